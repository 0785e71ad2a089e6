/*
 * Runs a six-entry input page whose view model raises events the page answers: each filled entry
 * is disabled, masked with an asterisk and hands focus to the next, while a restart request
 * reopens the first entry.
 */
namespace RegistroHorario;

public partial class LoginOfficePage : global::Microsoft.Maui.Controls.ContentPage
{
	public LoginOfficePage(RegistroHorario.Models.Profile profile = null)
	{
		InitializeComponent();
		BindingContext = new ViewModels.LoginOfficePageViewModel(Navigation, profile);

		// BindingContext is typed as object, so it is cast back to subscribe the page's handlers
		// to the view model created above.
		var viewModel = (ViewModels.LoginOfficePageViewModel)BindingContext;
		viewModel.FocusNextEntryRequested += OnFocusNextEntryRequested;
		viewModel.FocusEntry1Requested += OnFocusEntry1Requested;
	}
	
	protected override void OnAppearing()
	{
		base.OnAppearing();
	}
	protected override void OnDisappearing()
	{
		base.OnDisappearing();
	}

	private void OnFocusNextEntryRequested(string entryName)
	{
		// For example, "Entry3" locks and masks Entry3, then enables and focuses Entry4; unknown
		// names change nothing.
		switch (entryName)
		{
			case "Entry1":
				Entry1.IsEnabled = false;
				Entry1.Text = "*";
				Entry2.IsEnabled = true;
				Entry2.Focus();
				break;
			case "Entry2":
				Entry2.IsEnabled = false;
				Entry2.Text = "*";
				Entry3.IsEnabled = true;
				Entry3.Focus();
				break;
			case "Entry3":
				Entry3.IsEnabled = false;
				Entry3.Text = "*";
				Entry4.IsEnabled = true;
				Entry4.Focus();
				break;
			case "Entry4":
				Entry4.IsEnabled = false;
				Entry4.Text = "*";
				Entry5.IsEnabled = true;
				Entry5.Focus();
				break;
			case "Entry5":
				Entry5.IsEnabled = false;
				Entry5.Text = "*";
				Entry6.IsEnabled = true;
				Entry6.Focus();
				break;
			case "Entry6":
				// Last entry, no next step needed
				Entry6.IsEnabled = false;
				Entry6.Text = "*";
				break;
			default:
				break;
		}
	}
	private void OnFocusEntry1Requested()
	{
		Entry1.IsEnabled = true;
		// Only Entry1 and Entry6 change here; Entry2 to Entry5 keep their current state and text.
		Entry6.IsEnabled = false;
		Entry1.Focus();
	}

}
