/*
 * Checks that pushes to the company topic are stored only once and listed with a company filter.
 * Push builds the topic from company 5 and the android_id file in the phone's data directory, then
 * sends a new item. The first session opens the notifications tab twice and sends a duplicate push
 * and one for a second company. A restart on the same data then shows the list and the filter.
 */
using RegistroHorario.Device;
using static RegistroHorario.Tests.AccountErrorJobTests;
using static RegistroHorario.Tests.ScreenText;

namespace RegistroHorario.Tests
{
    /// <summary>Job 15: pushes to the company topic are stored and listed on the admin screen, with the company filter.</summary>
    public class PushJobTests
    {
        /// <summary>
        /// The topic is wta_5_ followed by the contents of the android_id file in the phone's data
        /// directory.
        /// </summary>
        static void Push(Phone phone, string title, string date, string companyId, string company) =>
            phone.Push($"wta_5_{File.ReadAllText(Path.Combine(phone.DataDir, "android_id"))}", new Dictionary<string, string>
            {
                ["sAction"] = "new", ["titleItem"] = title, ["bodyItem"] = "Aviso de " + company, ["dateItem"] = date,
                ["companyId"] = companyId, ["companyName"] = company,
            });

        [Fact]
        public void PushesToTheCompanyTopic_AreStoredOnce_AndFilteredByCompany()
        {
            using var s = new StandIns(Accounts);
            string dataDir;
            using (var phone = s.Boot())
            {
                Activate(phone, "ACME", "S-7");
                // Appearing again must not subscribe the page to pushes a second time.
                phone.Tab("Notificaciones");
                phone.Tab("Jornada");
                phone.Tab("Notificaciones");
                // The same push arrives twice but must show only one Turnos row.
                Push(phone, "Turnos", "2024-05-07 09:00:00", "5", "ACME");
                Push(phone, "Turnos", "2024-05-07 09:00:00", "5", "ACME");
                Push(phone, "Cierre", "2024-05-07 10:00:00", "6", "GLOBEX");
                dataDir = phone.DataDir;
            }

            // The admin phone, restarted on the same data, opens on the notifications page.
            using var admin = s.Boot(dataDir: dataDir);
            var screen = admin.Screen();
            Assert.StartsWith("=== NotificationsPage", screen);
            Assert.Contains("row: Cierre | 2024-05-07 10:00:00 | Aviso de GLOBEX\n", screen);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "row: Turnos"));
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "row: Cierre"));

            Tap(admin, "button: Todos");
            Assert.Contains("[Todos] [ACME] [GLOBEX] [Cancelar]", admin.Screen());
            admin.Answer("GLOBEX");
            Assert.DoesNotContain("row: Turnos", admin.Screen());
            Assert.Contains("row: Cierre", admin.Screen());
        }
    }
}
