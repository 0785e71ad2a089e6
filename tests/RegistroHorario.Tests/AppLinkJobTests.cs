/*
 * Tests that an app link handed to the running app takes a signed-in user back to the clock tab
 * and leaves an unfinished login form untouched. Each test boots a phone with its own data
 * directory, optionally seeding a profile, then compares the screen text before and after the
 * link.
 */
using RegistroHorario.Device;
using RegistroHorario.Models;
using static RegistroHorario.Tests.AccountErrorJobTests;
using static RegistroHorario.Tests.ScreenText;

namespace RegistroHorario.Tests
{
    /// <summary>Job 20: an app link Android hands to the running app (a VIEW intent with the link's URI).</summary>
    public class AppLinkJobTests
    {
        /// <summary>
        /// Each boot gets a newly created temporary directory, so no profile or database carries
        /// over between tests.
        /// </summary>
        static Phone Boot(Action setup = null) => Phone.Boot(new PhoneOptions { DataDir = Directory.CreateTempSubdirectory("phone-").FullName, Setup = setup });

        [Fact]
        public void WithASession_ALinkOpensTheClockTabs()
        {
            using var phone = Boot(() => AppSettings.SaveProfile(new Profile { Sesion = "s1", UserId = 8, EmpresaId = 5, Empresa = "ACME", Usuario = "Bea" }));
            // The test first moves away from Jornada so the assertion can show that the link
            // itself switched the tab back.
            phone.Tab("Historial");

            phone.Link("https://go.example/?app=wta");

            Assert.Contains("tabs: [Jornada] | Semana | Historial | Configuración", phone.Screen());
        }

        [Fact]
        public void WithoutASession_ALinkLeavesTheLoginFormAsItIs()
        {
            using var phone = Boot();
            Tap(phone, "Activar mediante Serial");
            phone.Type(ScreenText.Number(phone.Screen(), "entry"), "ACME");
            // The snapshot is taken after typing, so a cleared entry or any navigation caused by
            // the link would make the screens differ.
            var form = phone.Screen();

            phone.Link("https://go.example/?app=wta");

            Assert.Equal(form, phone.Screen());
        }
    }
}
