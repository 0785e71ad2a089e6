/*
 * Checks how the app reacts when the server starts rejecting an account after activation: each
 * test signs in, rewrites data.json, then drives the phone and reads its screen and settings. An
 * inactive user or a changed kiosk password ends on the login page with the session cleared; a
 * trial-ended user keeps both.
 */
using RegistroHorario.Device;
using static RegistroHorario.Tests.ScreenText;

namespace RegistroHorario.Tests
{
    /// <summary>
    /// Job 16: licence and account errors met on the phone: the profile is cleared and the login page comes back;
    /// the trial-ended error keeps the session.
    /// </summary>
    public class AccountErrorJobTests
    {
        /// <summary>
        /// Tests edit this by text replacement of "S-8" and "1234", so each of these must appear
        /// only once in it.
        /// </summary>
        internal const string Accounts = """
            { "companies": [ { "id": 5, "name": "ACME", "activities": [ { "id": 1, "name": "Comida" } ],
                "users": [ { "id": 7, "name": "Ana", "serial": "S-7", "admin": true }, { "id": 8, "name": "Bea", "serial": "S-8", "datetime": "2024-05-06T18:00:00" } ],
                "offices": [ { "id": 27, "name": "Kiosko", "user": "kiosko", "password": "1234", "workers": [ { "id": 456, "name": "Luis", "device": 100123 } ] } ] } ] }
            """;

        internal static void ClockIn(Phone phone)
        {
            Tap(phone, "Iniciar");
            phone.Answer("Continuar");
        }

        [Theory]
        [InlineData("inactive", true)]
        [InlineData("trialEnded", false)]
        public void AccountStatusChanged_ClockingInEndsTheSessionOnlyForALicenceError(string status, bool loggedOut)
        {
            using var s = new StandIns(Accounts);
            using var phone = s.Boot();
            Activate(phone, "ACME", "S-8");
            // Adds a status to Bea only; the server re-reads its data file when the file's write
            // time changes and maps inactive and trialEnded to error texts, so the post made by
            // clocking in is refused in both cases.
            File.WriteAllText(Path.Combine(s.Dir, "data.json"), Accounts.Replace("\"S-8\"", $"\"S-8\", \"status\": \"{status}\""));

            ClockIn(phone);

            if (loggedOut)
            {
                Assert.Contains("alert: Error de autenticación / Por favor, revise sus credenciales", phone.Screen());
                phone.Answer("OK");
            }
            Assert.StartsWith(loggedOut ? "=== LoginPage" : "=== MainPage", phone.Screen());
            Assert.Equal(loggedOut, phone.InApp(() => AppSettings.Sesion) == null);
            Assert.Equal("[]", s.Records());
        }

        [Fact]
        public void KioskCredentialsChanged_NextLaunchClosesTheSessionAndResetsTheDevice()
        {
            using var s = new StandIns(Accounts);
            string dataDir;
            using (var kiosk = s.Boot())
            {
                Activate(kiosk, "ACME", "kiosko", "1234");
                Assert.StartsWith("=== LoginOfficePage", kiosk.Screen());
                dataDir = kiosk.DataDir;
            }
            // Only the password changes, so the kiosk's saved credentials no longer match on the
            // next launch.
            File.WriteAllText(Path.Combine(s.Dir, "data.json"), Accounts.Replace("\"1234\"", "\"9999\""));

            // Reusing the first phone's data directory gives the relaunch the kiosk's saved
            // session and settings.
            using var phone = s.Boot(dataDir: dataDir);

            Assert.Contains("alert: Sesión cerrada / La configuración ha cambiado. Contacte con su administrador.", phone.Screen());
            phone.Answer("OK");
            Assert.StartsWith("=== LoginPage", phone.Screen());
            Assert.False(phone.InApp(() => AppSettings.IsModeOffice || AppSettings.Sesion != null));
        }
    }
}
