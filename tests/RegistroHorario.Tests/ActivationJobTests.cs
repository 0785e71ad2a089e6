/*
 * Drives the activation paths of the login page against the accounts in Data and checks the
 * screen, the saved settings, the local database and the push topics afterwards. Successful
 * activations open the clock or the kiosk page with the matching user and company; refused ones
 * leave the login page showing an alert and every checked setting at its default.
 */
using Microsoft.Maui.Storage;
using Plugin.FirebasePushNotifications;
using RegistroHorario.Data;
using RegistroHorario.Device;
using RegistroHorario.Models;
using static RegistroHorario.Tests.ScreenText;

namespace RegistroHorario.Tests
{
    /// <summary>Activating the device: by company and serial, by QR, as an office kiosk, as a notifications admin.</summary>
    public class ActivationJobTests
    {
        internal const string Data = """
            { "companies": [
              { "id": 5, "name": "ACME",
                "users": [ { "id": 7, "name": "Ana", "serial": "SERIAL-1", "qr": 501, "type": 3, "datetime": "2024-05-06T18:00:00" } ],
                "offices": [ { "id": 27, "name": "Kiosko", "user": "kiosko", "password": "1234",
                  "workers": [ { "id": 456, "name": "Luis", "serial": "S456", "device": 100123 } ] } ] },
              { "id": 6, "name": "GLOBEX", "users": [ { "id": 11, "name": "Berta", "serial": "SERIAL-2" } ] } ] }
            """;

        /// <summary>
        /// Condenses the settings into one line, for example "True 7 False False 5" for a session,
        /// user 7, no office mode, no notifications, company 5.
        /// </summary>
        static string State() => $"{AppSettings.Sesion != null} {AppSettings.UserId} {AppSettings.IsModeOffice} {AppSettings.ReceiveNotification} {AppSettings.EmpresaId}";
        static string Topics() => string.Join(",", CrossFirebasePushNotification.Current.SubscribedTopics);

        [Fact]
        public void CompanyAndSerialOpenTheClockWithTheServersLastRecord()
        {
            using var s = new StandIns(Data);
            using var phone = s.Boot();
            Activate(phone, "ACME", "SERIAL-1");
            Assert.Contains("tabs: [Jornada] | Semana | Historial | Configuración", phone.Screen());
            Assert.Contains("¡Hola, Ana!", phone.Screen());
            Assert.Equal("True 7 False False 5", phone.InApp(State));
            // With no record posted yet, the server sends the data file's last event, type 3 at
            // 2024-05-06T18:00:00, which the phone stores as a synced Fin record for user 7.
            Assert.Equal("7 Fin 2024-05-06T18:00:00 True", phone.InApp(() => string.Join(";",
                Task.Run(() => DBManager.Shared.GetRegistrosAsync()).Result.Select(r => $"{r.UserId} {r.RTipo} {r.Fecha:s} {r.IsSynced}"))));
            Assert.Contains("\"sCodigo\":\"SERIAL-1\"", phone.InApp(() => Task.Run(() => SecureStorage.GetAsync("authInfo")).Result));
        }

        [Fact]
        public void WrongSerialShowsTheActivationError()
        {
            using var s = new StandIns(Data);
            using var phone = s.Boot();
            Activate(phone, "ACME", "SERIAL-9");
            Assert.StartsWith("=== LoginPage", phone.Screen());
            Assert.Contains("alert: Error de activación / Compruebe sus credenciales", phone.Screen());
            // An unknown serial finds no user on the server, and no setting is saved.
            Assert.Equal("False 0 False False 0", phone.InApp(State));
        }

        /// <summary>
        /// The server matches a QR activation on the user's qr, 501 for Ana, but only the link
        /// whose app parameter is wta signs her in; the other gets the activation error.
        /// </summary>
        [Theory]
        [InlineData("https://go.example/?app=wta&id=501", "¡Hola, Ana!", "True 7 False False 5")]
        [InlineData("https://go.example/?app=otra&id=501", "alert: Error de activación / Compruebe sus credenciales", "False 0 False False 0")]
        public void QrCodeAfterTermsAndConfirmation(string code, string shown, string state)
        {
            using var s = new StandIns(Data);
            using var phone = s.Boot();
            phone.Tap(ScreenText.Number(phone.Screen(), "Activar por QR"));
            phone.Tap(ScreenText.Number(phone.Screen(), "Aceptar"));
            Assert.StartsWith("=== ScannerPage", phone.Screen());
            phone.Scan(code);
            phone.Answer("Confirmar");
            Assert.Contains(shown, phone.Screen());
            Assert.Equal(state, phone.InApp(State));
        }

        /// <summary>
        /// The password must match office 27's; on success the office id becomes UserId, office
        /// mode turns on and worker 456 is stored, while the wrong password stores no worker.
        /// </summary>
        [Theory]
        [InlineData("1234", "=== LoginOfficePage", "True 27 True False 5", "456")]
        [InlineData("9999", "alert: Error de activación / Compruebe sus credenciales", "False 0 False False 0", "")]
        public void OfficeKioskByUserAndPassword(string password, string shown, string state, string users)
        {
            using var s = new StandIns(Data);
            using var phone = s.Boot();
            Activate(phone, "ACME", "kiosko", password);
            Assert.Contains(shown, phone.Screen());
            Assert.Equal(state, phone.InApp(State));
            Assert.Equal(users, phone.InApp(() => string.Join(",", Task.Run(() => DBManager.Shared.GetUsersAsync()).Result.Select(u => u.IdUsuario))));
        }

        [Fact]
        public void AdminSubscriptionFromTheLoginForm()
        {
            using var s = new StandIns(Data);
            using var phone = s.Boot();
            // Two asterisks plus the company id subscribe as notifications admin instead of
            // signing in: the server answers OK for ACME's **5, so no session is made but
            // notifications are enabled for company 5.
            Activate(phone, "ACME", "**5");
            Assert.StartsWith("=== NotificationsPage ===\n 1. label: ACME", phone.Screen());
            Assert.Equal("False 0 False True 5", phone.InApp(State));
            // The topic joins wta, the company id and the device pin, read here from the phone's
            // android_id file.
            Assert.Equal($"wta_5_{File.ReadAllText(Path.Combine(phone.DataDir, "android_id"))}", phone.InApp(Topics));
        }

        [Fact]
        public void AdminSubscriptionFromTheAddTopicDialog()
        {
            using var s = new StandIns(Data);
            using var phone = s.Boot(() =>
            {
                AppSettings.SaveProfile(new Profile { Sesion = "s1", UserId = 7, EmpresaId = 5, Empresa = "ACME", Usuario = "Ana", NivelAcceso = 2 });
                AppSettings.ReceiveNotification = true;
                AppSettings.Pin = "p1";
            });
            phone.Tap(ScreenText.Number(phone.Screen(), "icon [f27a]"));
            var screen = phone.Screen();
            phone.Type(ScreenText.Number(screen, "entry (Empresa)"), "GLOBEX");
            phone.Type(ScreenText.Number(screen, "entry (Serial key)"), "**6");
            phone.Tap(ScreenText.Number(screen, "button: Aceptar"));
            Assert.DoesNotContain("popup", phone.Screen());
            // Sorted because the topic set has no fixed order; company 5 comes from the saved
            // profile and 6 from the dialog's **6.
            Assert.Equal("wta_5_p1,wta_6_p1", string.Join(",", phone.InApp(Topics).Split(',').Order()));
        }
    }
}
