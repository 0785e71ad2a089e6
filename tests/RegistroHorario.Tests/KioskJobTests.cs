/*
 * Tests that config choices persist and covers the office kiosk, reusing HistoryJobTests' data and
 * activation. The first test changes the speech switch and the camera choice, then restarts on the
 * same data directory to check both settings. The others enter six-digit worker codes and reach
 * the config screen through the logo: offline, with a wrong password, then with the right one.
 */
namespace RegistroHorario.Tests
{
    /// <summary>The config screen and the office kiosk: a worker's code, restricted config access (jobs 13-14).</summary>
    public class KioskJobTests
    {
        [Fact]
        public void ConfigKeepsTheSpeechSwitchAndTheCameraChoice()
        {
            using var s = new StandIns(HistoryJobTests.Data);
            string dataDir, screen;
            using (var phone = HistoryJobTests.Activate(s))
            {
                dataDir = phone.DataDir;
                phone.Tab("Configuración");
                screen = phone.Screen();
                // Element numbers come from one snapshot of the config screen, taken before
                // anything is changed.
                phone.Toggle(ScreenText.Number(screen, "switch"));
                phone.Tap(ScreenText.Number(screen, "Frontal"));
                phone.Tab("Jornada");
                // With the switch changed, the clock greets the user aloud, shown as "says: Dora".
                Assert.Contains("says: Dora", phone.Screen());
            }

            using var again = s.Boot(dataDir: dataDir);
            Assert.Contains("says: Dora", again.Screen());
            again.Tab("Configuración");
            screen = again.Screen();
            Assert.Contains("radio: (o) Frontal", screen);
            Assert.Contains("switch: on", screen);
        }

        [Theory]
        [InlineData("123456", "=== MainPage", "¡Hola, Luis!")]
        [InlineData("999999", "=== LoginOfficePage", "alert: Atención / Código incorrecto")]
        public void AWorkersCodeOpensTheirClock(string code, string page, string shown)
        {
            using var s = new StandIns(HistoryJobTests.Data);
            using var phone = HistoryJobTests.Activate(s, office: true);
            var screen = phone.Screen();
            // The code is entered one digit per entry, the i-th digit into the i-th entry.
            for (int i = 0; i < 6; i++) phone.Type(ScreenText.Number(screen, "entry", i), code[i].ToString());
            phone.Tap(ScreenText.Number(screen, "button: Aceptar"));
            screen = phone.Screen();
            Assert.StartsWith(page, screen);
            Assert.Contains(shown, screen);
        }

        [Fact]
        public void KioskConfigNeedsTheOfficePasswordAndLeadsBackToTheKiosk()
        {
            using var s = new StandIns(HistoryJobTests.Data);
            using var phone = HistoryJobTests.Activate(s, office: true);
            var logo = ScreenText.Number(phone.Screen(), "imagebutton");
            // While offline the credentials cannot be checked, so even the right password ends in
            // an error alert.
            phone.Offline();
            phone.Tap(logo);
            phone.Answer("kiosko");
            phone.Answer("1234");
            Assert.Contains("alert: Error /", phone.Screen());
            phone.Answer("Cancelar");
            phone.Online();

            phone.Tap(logo);
            phone.Answer("kiosko");
            // A wrong password while online is refused with the access-denied alert.
            phone.Answer("0000");
            Assert.Contains("alert: Acceso denegado / Compruebe sus credenciales", phone.Screen());
            phone.Answer("Aceptar");

            phone.Tap(logo);
            phone.Answer("kiosko");
            phone.Answer("1234");
            var screen = phone.Screen();
            Assert.StartsWith("=== ConfigPage", screen);
            // The image button on the config screen leads back to the kiosk login.
            phone.Tap(ScreenText.Number(screen, "imagebutton"));
            Assert.StartsWith("=== LoginOfficePage", phone.Screen());
        }
    }
}
