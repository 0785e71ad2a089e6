using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using RegistroHorario.Models;
using RegistroHorario.Models.Sync;
using RegistroHorario.Resx;
using Ws = RegistroHorario.Conexion.Conexion;

namespace RegistroHorario.Tests
{
    /// <summary>
    /// The app's own Conexion against the web-service stand-in: sign-in, records, account errors.
    /// </summary>
    public class ServerTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Only the serial and company change between calls; the action, pin, version and system
        /// text are fixed.
        /// </summary>
        static AuthAction Activar(string serial, string empresa = "ACME") =>
            new AuthAction { Action = "activar", Empresa = empresa, Codigo = serial, Pin = "pin-1", Version = "1.0", Sistema = "Android - test" };

        static async Task<Profile> SignIn(string serial)
        {
            var auth = Activar(serial);
            var profile = await Ws.AuthAsync(auth);
            AppSettings.SaveProfile(profile);
            await SecureStorage.SetAsync("authInfo", JsonConvert.SerializeObject(auth));
            return profile;
        }

        [Fact]
        public async Task ActivationBySerial_GivesTheAccountsProfile()
        {
            // The company is given in lowercase, and the asserts require the sign-in to succeed
            // anyway.
            var profile = await Ws.AuthAsync(Activar("SERIAL-1", "acme"));

            Assert.True(profile.IsValid);
            Assert.Equal(("Ana", 5, true), (profile.Usuario, profile.EmpresaId, profile.IsAdmin));
            Assert.Equal(new[] { "Comida", "Médico" }, profile.Actividades.Select(a => a.Nombre));
            Assert.Equal((new DateTime(2024, 5, 6, 18, 0, 0), 3), (profile.CurrentRegistro.DFecha, profile.CurrentRegistro.ITipo));
        }

        [Fact]
        public async Task PostedRecord_IsKept_AndAnIncidentEditUpdatesIt()
        {
            await SignIn("SERIAL-P");
            var start = new DateTime(2024, 5, 7, 9, 0, 0);
            var registro = new Registro { Fecha = start, ITipo = 0 };

            // The answer is read as two space-separated parts, with the second parsed as the
            // remote id: for example, "OK 3" gives id 3.
            var id = int.Parse((await Ws.PostToWS(registro)).Split(' ')[1]);
            // Posting again with RemoteId set and an incident attached edits the existing record.
            // Its time is moved fifteen minutes earlier.
            registro.RemoteId = id;
            registro.Fecha = start.AddMinutes(-15);
            registro.Incidencia = new Incidencia { Fecha = start.ToString("g"), Description = "Olvidé fichar" };

            // The edit must answer with the same id as the first post.
            Assert.Equal($"OK {id}", await Ws.PostToWS(registro));
            // The kept time is checked by activating again and reading the account's current
            // record.
            var last = (await Ws.AuthAsync(Activar("SERIAL-P"))).CurrentRegistro;
            Assert.Equal((start.AddMinutes(-15), 0), (last.DFecha, last.ITipo));
        }

        [Theory]
        [InlineData("SERIAL-OLD", "ACME", "Error: Codigo de activacion incorrecto.", true)]
        [InlineData("SERIAL-INACTIVE", "ACME", "Error: Usuario inactivo.", true)]
        [InlineData("SERIAL-OFF", "INITECH", "Error: licencia desactivada", true)]
        [InlineData("SERIAL-TRIAL", "UMBRELLA", "Error: Finalizó el periodo de prueba. Contacto con el proveedor.", false)]
        public async Task AccountErrors_StopTheSignIn_AndTheLicenceOnesClearTheProfile(string serial, string empresa, string error, bool cleared)
        {
            // A valid sign-in first ensures a session exists, so the last assert can tell whether
            // the error cleared it.
            await SignIn("SERIAL-1");

            var ex = await Assert.ThrowsAsync<Exception>(() => Ws.AuthAsync(Activar(serial, empresa)));

            Assert.Equal(error, ex.Message);
            // A null Sesion means the profile was cleared. In the last data row cleared is false,
            // so that error keeps the session.
            Assert.Equal(cleared, AppSettings.Sesion == null);
        }

        [Fact]
        public async Task OfficeSignIn_GivesTheWorkers_OrCode525ForWrongCredentials()
        {
            // An office request carries a user and password and an empty activation code.
            AuthAction Office(string pwd) => new AuthAction { Action = "loginOffice", Empresa = "ACME", Usuario = "kiosko", Pwd = pwd, Codigo = "" };

            Assert.Equal(new[] { "Luis", "Marta" }, (await Ws.AuthAsync(Office("1234"))).Users.Select(u => u.Nombre));
            var ex = await Assert.ThrowsAsync<Exception>(() => Ws.AuthAsync(Office("bad")));
            // Wrong office credentials surface as an exception whose message is the
            // CheckCredentials resource text.
            Assert.Equal(AppResources.CheckCredentials, ex.Message);
        }
    }
}
