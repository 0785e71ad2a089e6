using Android.App;
using Android.Content;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using RegistroHorario.Andrid;
using RegistroHorario.Andrid.Services;
using RegistroHorario.Helpers;
using RegistroHorario.Models;
using RegistroHorario.Models.Sync;
using RegistroHorario.ViewModels;
using Shiny.Jobs;
using Ws = RegistroHorario.Conexion.Conexion;

namespace RegistroHorario.Tests
{
    /// <summary>
    /// The Android head on the Android stand-in: the app Android creates, the older secure store's hand-over, the file picker.
    /// </summary>
    public class AndroidHeadTests : IClassFixture<ServerFixture>
    {
        readonly MainApplication application = new(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);

        public AndroidHeadTests()
        {
            // xUnit builds a new instance per test, so these folders and OnCreate are fresh for
            // each test; the session preference is removed so a session from another test does not
            // carry over.
            AndroidHost.DataDir = Directory.CreateTempSubdirectory("android-data-").FullName;
            AndroidHost.ExternalStorageDir = Directory.CreateTempSubdirectory("android-sdcard-").FullName;
            Preferences.Remove(nameof(AppSettings.Sesion));
            application.OnCreate();
        }

        [Fact]
        public void MainApplication_BuildsTheApp_WithWhatItsPagesAndViewModelsResolve()
        {
            var services = application.Services;

            Assert.IsType<App>(application.Application);
            Assert.Equal(AndroidHost.AndroidId, services.GetRequiredService<Helpers.IDeviceInfo>().Pin);
            foreach (var type in new[] { typeof(INavigationService), typeof(IJobManager), typeof(IPostNotificationPermissionService), typeof(ISecureStorageService),
                         typeof(IFile), typeof(LoginPage), typeof(LoginPageViewModel), typeof(MainPageViewModel) })
                Assert.IsAssignableFrom(type, services.GetRequiredService(type));
        }

        [Fact]
        public async Task AuthInfoOfTheOlderSecureStore_IsHandedOverOnce()
        {
            var auth = JsonConvert.SerializeObject(new AuthAction { Action = "activar", Empresa = "ACME", Codigo = "SERIAL-1", Pin = "pin-1" });
            // Puts authInfo where the older store kept it, the package's .xamarinessentials shared
            // preferences, with nothing under that key in SecureStorage.
            Android.App.Application.Context.GetSharedPreferences(AndroidHost.PackageName + ".xamarinessentials", FileCreationMode.Private).Edit().PutString("authInfo", auth).Commit();
            SecureStorage.Remove("authInfo");

            await Ws.RenewAuth(new Registro());

            Assert.Equal(auth, await SecureStorage.GetAsync("authInfo"));
            // After the hand-over the older store no longer gives the value, so it cannot be
            // copied a second time.
            Assert.Equal("", await App.Services.GetRequiredService<ISecureStorageService>().GetAsync("authInfo"));
        }

        [Fact]
        public async Task PickedFile_ReachesPickFilesCaller()
        {
            var uiThread = DispatcherProvider.Current;
            // Runs UI-thread work inline so the picker's callbacks complete during the test; the
            // previous provider is restored in finally.
            DispatcherProvider.SetCurrent(new Inline());
            var document = Path.Combine(AndroidHost.DownloadsDir, "informe.xlsx");
            File.WriteAllText(document, "hoja");
            AndroidHost.Granted.Add(Android.Manifest.Permission.ReadExternalStorage);
            AndroidHost.Launch(new Intent { ActivityType = typeof(Andrid.MainActivity) });
            var started = new List<(Context From, Intent Intent, int RequestCode)>();
            Action<Context, Intent, int> onStarted = (from, intent, code) => started.Add((from, intent, code));
            AndroidHost.ActivityStarted += onStarted;
            try
            {
                var pick = application.Services.GetRequiredService<IFile>().PickFile(".xlsx");
                // The first started activity is the app's picker; launching it makes it start the
                // system chooser, the last activity recorded.
                var picker = AndroidHost.Launch(started[0].Intent);
                var chooser = started.Last();
                Assert.Single(started, x => x.Intent.Action == Intent.ActionChooser);
                // The chooser wraps a request for the Office Open XML spreadsheet type used by
                // .xlsx files.
                Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", ((Intent)chooser.Intent.Extras[Intent.ExtraIntent]).Type);

                picker.PerformActivityResult(chooser.RequestCode, Result.Ok, new Intent { Data = AndroidHost.OfferDocument(document) });

                // The timeout turns a result that never arrives into a failure instead of a hung
                // test.
                var path = await pick.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal(("informe.xlsx", "hoja"), (Path.GetFileName(path), File.ReadAllText(path)));
            }
            finally
            {
                AndroidHost.ActivityStarted -= onStarted;
                DispatcherProvider.SetCurrent(uiThread);
            }
        }

        /// <summary>Runs what is dispatched to the UI thread at once.</summary>
        sealed class Inline : IDispatcherProvider, IDispatcher
        {
            public IDispatcher GetForCurrentThread() => this;
            public bool IsDispatchRequired => false;
            /// <summary>
            /// Runs the action on the calling thread, and IsDispatchRequired being false lets
            /// callers skip dispatching.
            /// </summary>
            public bool Dispatch(Action action) { action(); return true; }
            public bool DispatchDelayed(TimeSpan delay, Action action) => false;
            public IDispatcherTimer CreateTimer() => null;
        }
    }
}
