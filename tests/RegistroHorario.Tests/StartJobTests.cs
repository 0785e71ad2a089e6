using RegistroHorario.Data;
using RegistroHorario.Device;
using RegistroHorario.Models;
using static RegistroHorario.Tests.ScreenText;

namespace RegistroHorario.Tests
{
    /// <summary>The phone starts the app as Android does: the first page the app chooses, and what it does at launch.</summary>
    public class StartJobTests
    {
        /// <summary>
        /// This stores a profile with a session for a user, so a launch finds someone already
        /// signed in.
        /// </summary>
        static void Session() => AppSettings.SaveProfile(new Profile { Sesion = "s1", UserId = 11, EmpresaId = 6, Empresa = "GLOBEX", Usuario = "Berta" });

        [Theory]
        [InlineData("none", "=== LoginPage ===\n 1. label: {pin}")]
        [InlineData("session", "tabs: [Jornada] | Semana | Historial | Configuración\n 1. label: ¡Hola, Berta!")]
        [InlineData("office", "=== LoginOfficePage")]
        [InlineData("admin", "=== NotificationsPage ===\n 1. imagebutton: icon [f27a]\n 2. label: ACME")]
        public void StartPageFollowsTheStoredSettings(string stored, string shown)
        {
            // No Server is given here, so the page chosen can depend only on what Setup stored.
            using var phone = Phone.Boot(new PhoneOptions
            {
                DataDir = Directory.CreateTempSubdirectory("phone-").FullName,
                Setup = stored switch
                {
                    "session" => Session,
                    "office" => () => AppSettings.IsModeOffice = true,
                    "admin" => () =>
                    {
                        // Access level 2 together with ReceiveNotification is the combination
                        // expected to open NotificationsPage.
                        AppSettings.SaveProfile(new Profile { Sesion = "s1", UserId = 7, EmpresaId = 5, Empresa = "ACME", Usuario = "Ana", NivelAcceso = 2 });
                        AppSettings.ReceiveNotification = true;
                    },
                    _ => null,
                },
            });
            // The {pin} placeholder is replaced with the android_id file from the phone's data
            // folder, because the login page shows that value.
            Assert.Contains(shown.Replace("{pin}", File.ReadAllText(Path.Combine(phone.DataDir, "android_id"))), phone.Screen());
        }

        [Fact]
        public void LaunchWithSessionRenewsTheSignInAndSendsPendingRecords()
        {
            using var s = new StandIns(ActivationJobTests.Data);
            string dir, session;
            using (var phone = s.Boot())
            {
                Activate(phone, "GLOBEX", "SERIAL-2");
                session = phone.InApp(() => AppSettings.Sesion);
                // The record is written straight to the local database, so it is pending and
                // nothing has been posted yet.
                phone.InApp(() => Task.Run(() => DBManager.Shared.InsertAsync(new Registro { Fecha = new DateTime(2024, 5, 7, 9, 0, 0), RTipo = RegistroTipo.Inicio, ITipo = 0, Pin = AppSettings.Pin })).Wait());
                dir = phone.DataDir;
            }
            // After the first phone closes, the server still holds no records.
            Assert.Equal("[]", s.Records());
            // Passing the earlier data folder makes this boot a relaunch of the same installation.
            using (var phone = s.Boot(dataDir: dir))
            {
                Assert.NotEqual(session, phone.InApp(() => AppSettings.Sesion));
                // No pending records remain, so the launch sent the stored one.
                Assert.Equal(0, phone.InApp(() => Task.Run(() => DBManager.Shared.GetRegistrosPendingAsync()).Result.Count));
            }
            var record = System.Text.Json.Nodes.JsonNode.Parse(s.Records())[0];
            // The posted record carries the company and user ids of the activated account and type
            // 0.
            Assert.Equal("6 11 0", $"{record["CompanyId"]} {record["UserId"]} {record["Tipo"]}");
        }
    }
}
