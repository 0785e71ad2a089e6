/*
 * Shows a popup that asks the user for a photo and hands the result back through a
 * TaskCompletionSource that the caller awaits. The caller sets tcs before showing the page. The
 * user can trigger a capture directly, or by confirming while no photo exists yet. A later confirm
 * completes tcs with the stored photo, and cancel deletes any stored file and completes it with a
 * negative result. The shared canExecute flag, refreshed through CanExecute, disables all three
 * commands while a capture or close is in progress.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;


using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Media;

using Mopups.Services;

using RegistroHorario.Helpers;
using RegistroHorario.Resx;

using Colors = Microsoft.Maui.Graphics.Colors;

namespace RegistroHorario.Views.Dialogs;

public partial class PhotoDialogPage
{
    /// <summary>
    /// Must be assigned by the caller before any command runs. OnOK and OnCancel complete it, set
    /// it to null and leave the commands disabled, so it is completed at most once.
    /// </summary>
    public TaskCompletionSource<InputDialogResult> tcs;
    private bool canExecute;
    /// <summary>
    /// Empty until a capture succeeds. On Android it holds the capture's full path; elsewhere it
    /// holds just the file name inside AppSettings.DocumentsFolder.
    /// </summary>
    private string photo;

    /// <summary>
    /// Two-way bindable properties that the XAML binds to, since the constructor makes the page its
    /// own BindingContext.
    /// </summary>
    public static BindableProperty PositiveTextProperty = BindableProperty.Create("PositiveText", typeof(string), typeof(PhotoDialogPage), default(string), BindingMode.TwoWay);
    public static BindableProperty NegativeTextProperty = BindableProperty.Create("NegativeText", typeof(string), typeof(PhotoDialogPage), default(string), BindingMode.TwoWay);
    public static BindableProperty MessageTextProperty = BindableProperty.Create("MessageText", typeof(string), typeof(PhotoDialogPage), default(string), BindingMode.TwoWay);
    public static BindableProperty TitleTextProperty = BindableProperty.Create("TitleText", typeof(string), typeof(PhotoDialogPage), default(string), BindingMode.TwoWay);
    public static BindableProperty PlaceHolderProperty = BindableProperty.Create("PlaceHolder", typeof(string), typeof(PhotoDialogPage), default(string), BindingMode.TwoWay);
    public static BindableProperty CameraSelectedProperty = BindableProperty.Create("CameraSelected", typeof(bool), typeof(PhotoDialogPage), null, BindingMode.TwoWay);
    public string PositiveText
    {
        get => (string)GetValue(PositiveTextProperty);
        set => SetValue(PositiveTextProperty, value);
    }
    public string NegativeText
    {
        get => (string)GetValue(NegativeTextProperty);
        set => SetValue(NegativeTextProperty, value);
    }
    public string MessageText
    {
        get => (string)GetValue(MessageTextProperty);
        set => SetValue(MessageTextProperty, value);
    }
    public string TitleText
    {
        get => (string)GetValue(TitleTextProperty);
        set => SetValue(TitleTextProperty, value);
    }
    public string PlaceHolder
    {
        get => (string)GetValue(PlaceHolderProperty);
        set => SetValue(PlaceHolderProperty, value);
    }
    public bool CameraSelected
    {
        get => (bool)GetValue(CameraSelectedProperty);
        set => SetValue(CameraSelectedProperty, value);
    }

    public ICommand NegativeCommand { get; private set; }
    public ICommand PossitiveCommand { get; private set; }
    public ICommand TakePickCommand { get; private set; }

    /// <summary>
    /// All three commands share the canExecute predicate, so the CanExecute(true) call is what
    /// first enables them.
    /// </summary>
    public PhotoDialogPage()
    {
        InitializeComponent();
        NegativeCommand = new Command(OnCancel, arg => canExecute);
        PossitiveCommand = new Command(OnOK, arg => canExecute);
        TakePickCommand = new Command(async arg => await TakePhoto(), arg => canExecute);
        CanExecute(true);
        BindingContext = this;
    }

    /// <summary>
    /// The commands are disabled before either branch runs. Closing then leaves them off for good,
    /// while the capture path turns them back on itself when it finishes or fails.
    /// </summary>
    void OnOK(object obj)
    {
        CanExecute(false);
        if (!string.IsNullOrEmpty(photo))
        {
            IsBusy = true;
            tcs.TrySetResult(new InputDialogResult(true, photo));
            tcs = null;
            MopupService.Instance.PopAsync();
        }
        else
        {
            TakePhoto();
        }
    }

    /// <summary>
    /// Android captures directly and keeps the picker's file where it is. Other platforms check
    /// permissions first, then copy or move the capture into the documents folder on a worker
    /// thread. Every exit path calls CanExecute(true) so the dialog stays usable.
    /// </summary>
    private async Task TakePhoto()
    {
        CanExecute(false);
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            try
            {
                // Realizar la captura de foto
                var photoAndroid = await MediaPicker.CapturePhotoAsync();

                // A null result means no photo was returned, so the commands are re-enabled
                // without changing anything.
                if (photoAndroid == null)
                {
                    CanExecute(true);
                    return;
                }

                // Si se toma la foto correctamente, establecer la imagen
                string fileName = photoAndroid.FileName = $"foto_{AppSettings.UserId}_{DateTime.Now.Ticks}.jpg";
                var newFile = Path.Combine(FileSystem.CacheDirectory, photoAndroid.FileName);
                photo = photoAndroid.FullPath;
                // Control updates must run on the UI thread. Setting PositiveText to "Confirmar"
                // shows the user that the next OK press returns this photo instead of capturing
                // again.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    imageView.Source = ImageSource.FromFile(photoAndroid.FullPath);
                    PositiveButton.ImageSource = null;
                    PositiveText = "Confirmar";
                    IsBusy = false;
                    CanExecute(true);
                });
            }
            catch (Exception ex)
            {
                // Any exception during the Android capture is reported as the camera being
                // unavailable or lacking permission.
                await DisplayAlert(AppResources.CameraNotAvailable, AppResources.MustGrantPermission, "OK");
                CanExecute(true);
            }
        }
        else
        {
            if (!MediaPicker.IsCaptureSupported)
            {
                await DisplayAlert("Cámara no disponible", "No es posible continuar.", "OK");
                CanExecute(true);
                return;
            }
            // Comprobar permisos de cámara
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            var storageStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

            // If either permission is missing, both are requested again. The capture only proceeds
            // when both end up granted.
            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                // Solicitar permisos si no están concedidos
                cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
                storageStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
            }
            if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                // Capturar la foto con un nombre único
                string fileName = $"foto_{AppSettings.UserId}_{DateTime.Now.Ticks}.jpg";
                var file = await MediaPicker.CapturePhotoAsync(
                    new MediaPickerOptions
                    {
                        Title = fileName,
                    }
                );
                if (file == null)
                {
                    CanExecute(true);
                    return;
                }
                IsBusy = true;
                // The file copy or move runs off the UI thread. Its results and any error are
                // marshalled back with BeginInvokeOnMainThread.
                await Task.Run(async () =>
                {
                    try
                    {
                        string destination = Path.Combine(AppSettings.DocumentsFolder, fileName);
                        // Deletes the previous capture before its name is replaced, so retaking
                        // does not leave older files in the documents folder.
                        if (!string.IsNullOrEmpty(photo))
                            File.Delete(Path.Combine(AppSettings.DocumentsFolder, photo));

                        photo = fileName;
                        // On iOS the stream is passed through IImageHelper to fix orientation and
                        // the resulting bytes are written out. Other platforms simply move the
                        // captured file.
                        if (DeviceInfo.Platform == DevicePlatform.iOS)
                        {
                            byte[] fileBytes;
                            using (var fileStream = await file.OpenReadAsync())
                            {
                                fileBytes = await App.Services.GetRequiredService<IImageHelper>().RotateCameraImageToProperOrientation(fileStream);
                            }
                            File.WriteAllBytes(destination, fileBytes);
                        }
                        else
                        {
                            // Mover archivo de la cámara a la carpeta de documentos
                            File.Move(file.FullPath, destination);
                        }
                        // Asignar la ruta al ImageSource en el hilo principal
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            imageView.Source = ImageSource.FromFile(destination);
                            PositiveButton.ImageSource = null;
                            PositiveText = "Confirmar";
                            IsBusy = false;
                            CanExecute(true);
                        });
                    }
                    catch (Exception ex)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Error", "Se ha producido un error inesperado", "OK");
                            IsBusy = false;
                            CanExecute(true);
                        });
                    }
                });

            }
            else
            {
                await DisplayAlert("Permisos denegados", "No es posible capturar fotos", "OK");
                CanExecute(true);
            }
        }
    }

    /// <summary>
    /// Returns true at once if camera permission is already granted; otherwise it asks once and
    /// reports whether the answer was a grant.
    /// </summary>
    private async Task<bool> CheckAndRequestCameraPermission()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
        if (status == PermissionStatus.Granted) return true;

        status = await Permissions.RequestAsync<Permissions.Camera>();
        return status == PermissionStatus.Granted;
    }

    private bool textMandatory = true;

    public bool TextMandatory
    {
        get => textMandatory;
        set
        {
            textMandatory = value;
            // Passing null raises PropertyChanged for all properties, so every binding on the page
            // re-reads its value.
            OnPropertyChanged(null);
        }
    }
    void OnCancel(object obj)
    {
        CanExecute(false);
        // When photo holds an Android full path, Path.Combine returns that rooted path unchanged,
        // so the capture itself is deleted.
        if (!string.IsNullOrEmpty(photo))
            File.Delete(Path.Combine(AppSettings.DocumentsFolder, photo));
        tcs.TrySetResult(new InputDialogResult(false, null));
        tcs = null;
        MopupService.Instance.PopAsync();

    }
    /// <summary>
    /// All three commands are refreshed here, so their enabled state tracks the flag.
    /// </summary>
    void CanExecute(bool value)
    {
        // The flag has to be set before ChangeCanExecute, because each command's predicate reads
        // it when re-evaluated.
        canExecute = value;
        ((Command)NegativeCommand).ChangeCanExecute();
        ((Command)PossitiveCommand).ChangeCanExecute();
        ((Command)TakePickCommand).ChangeCanExecute();
    }

    /// <summary>
    /// Returning true consumes the hardware back button, so the popup can only close through OK or
    /// Cancel, which complete tcs.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return true;
    }

    /// <summary>
    /// Returning false keeps the popup open when the area outside it is tapped, for the same
    /// reason.
    /// </summary>
    protected override bool OnBackgroundClicked()
    {

        return false;
    }
}
