/*
 * Shows a popup where the user draws a signature and hands the outcome back through the public tcs
 * field, which the caller must set before either button is used. OK renders the drawn lines to a
 * 300x200 PNG and writes it to disk. It then completes tcs with the file name and closes the
 * popup. Cancel completes tcs with a false result instead. Both commands share one canExecute
 * flag, and neither the back button nor a background tap closes the popup.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Mopups.Pages;
using Mopups.Services;
using RegistroHorario.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace RegistroHorario.Views.Dialogs;

public partial class SignatureDialog : PopupPage
{
	private INavigationService _navigationService;

	/// <summary>
	/// Shared gate for both commands; change it only through CanExecute so bound buttons refresh.
	/// </summary>
	private bool canExecute;

	public ICommand NegativeCommand { get; private set; }

	public static BindableProperty PositiveTextProperty = BindableProperty.Create(nameof(PositiveText),
		typeof(string),
		typeof(SignatureDialog),
		default(string),
		BindingMode.TwoWay);

	public string PositiveText
	{
		get => (string)GetValue(PositiveTextProperty);
		set => SetValue(PositiveTextProperty, value);
	}

	public static BindableProperty NegativeTextProperty = BindableProperty.Create(nameof(NegativeText),
		typeof(string),
		typeof(SignatureDialog),
		default(string),
		BindingMode.TwoWay);

	public string NegativeText
	{
		get => (string)GetValue(NegativeTextProperty);
		set => SetValue(NegativeTextProperty, value);
	}

	public static BindableProperty MessageTextProperty = BindableProperty.Create(nameof(MessageText),
		typeof(string),
		typeof(SignatureDialog),
		default(string),
		BindingMode.TwoWay);

	public string MessageText
	{
		get => (string)GetValue(MessageTextProperty);
		set => SetValue(MessageTextProperty, value);
	}

	public static BindableProperty TitleTextProperty = BindableProperty.Create(nameof(TitleText),
		typeof(string),
		typeof(SignatureDialog),
		default(string),
		BindingMode.TwoWay);

	public string TitleText
	{
		get => (string)GetValue(TitleTextProperty);
		set => SetValue(TitleTextProperty, value);
	}

	public static BindableProperty PlaceHolderProperty = BindableProperty.Create(nameof(PlaceHolder),
		typeof(string),
		typeof(SignatureDialog),
		default(string),
		BindingMode.TwoWay);

	public string PlaceHolder
	{
		get => (string)GetValue(PlaceHolderProperty);
		set => SetValue(PlaceHolderProperty, value);
	}

	public ICommand PossitiveCommand { get; private set; }

	public ObservableCollection<IDrawingLine> Lines { get; set; } = new ObservableCollection<IDrawingLine>();

	private bool textMandatory = true; // Define si texto en un input es obligatorio

	/// <summary>
	/// Both handlers call TrySetResult on this without a null check and then clear it, so it must
	/// be assigned before any tap.
	/// </summary>
	public TaskCompletionSource<InputDialogResult> tcs;

	public SignatureDialog()
	{
		InitializeComponent();

		// The lambdas read canExecute on demand, so buttons only notice a change after
		// ChangeCanExecute is raised.
		NegativeCommand = new Command(OnCancel, (arg) => canExecute);
		PossitiveCommand = new Command(OnOK, (arg) => canExecute);
		CanExecute(true);

		BindingContext = this;
		_navigationService = App.Services.GetRequiredService<INavigationService>();
	}

	private async void OnOK(object obj)
	{
		bool hasLines = false;

		// Disabling first stops a second tap from saving twice while the image is being written.
		CanExecute(false);

		if (Lines != null) hasLines = CheckEmptyPoints(Lines);

		// With nothing drawn this takes the else branch, which re-enables the buttons and leaves
		// the popup open.
		if (Lines.Any() & hasLines)
		{
			IsBusy = true;
			string fileName = $"firma_{AppSettings.UserId}_{DateTime.Now.Ticks}.png";
			using var imageStream = await GetImageStreamAsync();

			await Task.Run(() =>
			{
				// The name is rebuilt here, so this later timestamp is the one saved and returned.
				fileName = $"firma_{AppSettings.UserId}_{DateTime.Now.Ticks}.png";
				// Only the bare file name is returned, so the caller must know the folder: the
				// temp folder on WinUI, otherwise AppSettings.DocumentsFolder.
				string filePath = Device.RuntimePlatform == "WinUI" ? Path.Combine(Path.GetTempPath(), fileName) : Path.Combine(AppSettings.DocumentsFolder, fileName);
				using (Stream outputFileStream = File.Create(filePath))
				{
					imageStream.CopyTo(outputFileStream);
				}
				// Completion and popping run on the main thread because the surrounding code runs
				// on a pool thread.
				MainThread.BeginInvokeOnMainThread(() =>
				{
					tcs.TrySetResult(new InputDialogResult(true, fileName));
					tcs = null;
					MopupService.Instance.PopAsync();
				});
			});
		}
		else
		{
			CanExecute(true);
		}
	}

	private async Task<Stream> GetImageStreamAsync()
	{
		var signaturesize = new Size(300, 200);
		Brush signatureColor = null;
		return await DrawingView.GetImageStream(Lines, signaturesize, signatureColor, default);
	}

	private bool CheckEmptyPoints(IEnumerable<IDrawingLine> lines)
	{
		// True when the sequence is non-null and has at least one line; individual points are not
		// checked.
		return lines?.Any() == true;
	}

	public bool TextMandatory
	{
		get => textMandatory;
		set
		{
			textMandatory = value;
			// A null property name signals that every bound property may have changed.
			OnPropertyChanged(null);
		}
	}

	private void OnCancel(object obj)
	{
		CanExecute(false);
		// Reports a negative result with no file name.
		tcs.TrySetResult(new InputDialogResult(false, null));
		tcs = null;
		MopupService.Instance.PopAsync();
	}

  private void CanExecute(bool value)
  {
    canExecute = value;
    ((Command) NegativeCommand).ChangeCanExecute();
    ((Command) PossitiveCommand).ChangeCanExecute();
  }

  /// <summary>
  /// Returning true consumes the back button, so the popup stays open.
  /// </summary>
  protected override bool OnBackButtonPressed()
  {
    // Disable SendBackButtonPressed.
    return true;
  }

  // Invoked when background is clicked
  protected override bool OnBackgroundClicked()
  {
    // Return false if you don't want to close this popup page when the background is clicked
    return false;
  }
}
