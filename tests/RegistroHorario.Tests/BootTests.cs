using RegistroHorario.Device;
using RegistroHorario.Models;

namespace RegistroHorario.Tests
{
    /// <summary>The phone starts the app as Android does and shows the first page the app chooses.</summary>
    public class BootTests
    {
        [Fact]
        public void WithoutSessionTheLoginPageShowsTheDevicePin()
        {
            using var phone = Phone.Boot(new PhoneOptions { DataDir = Directory.CreateTempSubdirectory("phone-").FullName });
            var screen = phone.Screen();
            Assert.StartsWith("=== LoginPage", screen);
            Assert.Contains(File.ReadAllText(Path.Combine(phone.DataDir, "android_id")), screen);
        }

        [Fact]
        public void WithSessionTheHistoryTabsOpenOnTheClock()
        {
            using var phone = Phone.Boot(new PhoneOptions
            {
                DataDir = Directory.CreateTempSubdirectory("phone-").FullName,
                Setup = () => AppSettings.SaveProfile(new Profile { Sesion = "s1", UserId = 11, EmpresaId = 6, Empresa = "GLOBEX", Usuario = "Berta" }),
            });
            var screen = phone.Screen();
            Assert.Contains("tabs: [Jornada] | Semana | Historial | Configuración", screen);
            Assert.Contains("¡Hola, Berta!", screen);
        }
    }
}
