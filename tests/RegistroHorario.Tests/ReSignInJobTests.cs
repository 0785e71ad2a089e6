using static RegistroHorario.Tests.AccountErrorJobTests;
using static RegistroHorario.Tests.ScreenText;

namespace RegistroHorario.Tests
{
    /// <summary>
    /// Job 17: a clock action whose session the server no longer takes (401 after a restart) or whose account settings
    /// changed (2003): the app signs in again, refreshes its settings and posts the record.
    /// </summary>
    public class ReSignInJobTests
    {
        [Fact]
        public void ServerForgotTheSession_ClockInSignsInAgainAndPostsTheRecord()
        {
            using var s = new StandIns(Accounts);
            using var phone = s.Boot();
            Activate(phone, "ACME", "S-8");
            var session = phone.InApp(() => AppSettings.Sesion);
            s.Restart();

            ClockIn(phone);

            Assert.Contains("\"UserId\":8,\"Tipo\":0", s.Records());
            Assert.NotEqual(session, phone.InApp(() => AppSettings.Sesion));
        }

        [Fact]
        public void AccountSettingsChanged_ClockInRefreshesThemAndPostsTheRecord()
        {
            using var s = new StandIns(Accounts);
            using var phone = s.Boot();
            Activate(phone, "ACME", "S-8");
            File.WriteAllText(Path.Combine(s.Dir, "data.json"), Accounts.Replace("\"Comida\" }", "\"Comida\" }, { \"id\": 2, \"name\": \"Médico\" }"));

            ClockIn(phone);
            Assert.Contains("\"UserId\":8,\"Tipo\":0", s.Records());

            Tap(phone, "Pausa");
            Assert.Contains("[Comida] [Médico]", phone.Screen());
        }
    }
}
