/*
 * Unit tests of model and helper rules that need no phone: notification parameters, day totals,
 * time texts, the epoch date converter and the JSON names exchanged with the server. A static
 * constructor installs in-memory Preferences through reflection, so AppSettings works off the
 * device. ProfileJson is a login reply that the profile and settings tests share.
 */
using System.Reflection;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RegistroHorario.Helpers;
using RegistroHorario.Models;
using RegistroHorario.Models.Sync;

namespace RegistroHorario.Tests
{
    /// <summary>
    /// The rules the jobs rest on: server parameters, day totals, time texts, wire names, settings.
    /// </summary>
    public class ModelRulesTests
    {
        /// <summary>
        /// The assertions expect the null bFirma to read as false and this profile to count as both
        /// admin and valid.
        /// </summary>
        const string ProfileJson = "{\"lId\":7,\"iIdEmpresa\":5,\"sEmpresa\":\"ACME\",\"sNombre\":\"Ana\",\"bHaceFotos\":true,\"bFirma\":null,\"sSesion\":\"s-123\",\"lNivelAcceso\":2," +
            "\"parametros\":[{\"clave\":\"startH\",\"value\":\"08:00\"}],\"actividades\":[{\"Id\":1,\"Nombre\":\"Comida\"},{\"Id\":2,\"Nombre\":\"Médico\"}],\"registro\":{\"fechahora\":\"2024-05-06T18:00:00\",\"Tipo\":3,\"UserId\":7}}";

        // Preferences throw on plain net10.0 until an implementation is installed.
        static ModelRulesTests() => typeof(Preferences).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { new ServerFixture.MemoryPreferences() });

        /// <summary>
        /// Only weekdays varies between cases. Passing null builds the failing case.
        /// </summary>
        static Parameters[] Params(string weekdays) => new[] { new Parameters("startH", "08:30"), new Parameters("endH", "17:00"),
            new Parameters("totalH", "07:45"), new Parameters("weekdays", weekdays), new Parameters("notifs", "t") };

        /// <summary>
        /// All dates fall in May 2024, and the day argument chooses between the 6th and the 7th.
        /// </summary>
        static Registro At(RegistroTipo tipo, int day, int hour, int minute = 0) => new Registro { RTipo = tipo, Fecha = new DateTime(2024, 5, day, hour, minute, 0) };

        /// <summary>
        /// Names are sorted ordinally, so capitalised names come before lowercase ones, as in the
        /// expected arrays.
        /// </summary>
        static string[] Names(object o) => JObject.Parse(JsonConvert.SerializeObject(o)).Properties().Select(p => p.Name).Order(StringComparer.Ordinal).ToArray();

        [Fact]
        public void NotificationConfig_ReadsTheServerParameters()
        {
            var config = new NotificationConfig(Params("1,2,3,4,5"));

            Assert.Equal((new TimeSpan(8, 30, 0), new TimeSpan(17, 0, 0), new TimeSpan(7, 45, 0), true), (config.StartTime, config.EndTime, config.TotalTime, config.IsActive));
            // Weekdays 1 to 5 turn on Monday to Friday. The array is listed from Sunday, so both
            // ends are false.
            Assert.Equal(new[] { false, true, true, true, true, true, false }, new[] { config.Sunday, config.Monday, config.Tuesday, config.Wednesday, config.Thursday, config.Friday, config.Saturday });
            // A null weekdays parameter makes the constructor throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new NotificationConfig(Params(null)));
        }

        /// <summary>
        /// A working day returns itself, while Saturday and Sunday roll forward to Monday.
        /// </summary>
        [Theory]
        [InlineData(DayOfWeek.Wednesday, DayOfWeek.Wednesday)]
        [InlineData(DayOfWeek.Saturday, DayOfWeek.Monday)]
        [InlineData(DayOfWeek.Sunday, DayOfWeek.Monday)]
        public void NotificationConfig_NextWorkingDay(DayOfWeek today, DayOfWeek next) =>
            Assert.Equal(next, new NotificationConfig(Params("1,2,3,4,5")).GetNextDayOfWeek(today));

        [Fact]
        public void Log_SubtractsPairedPausesFromTheDay()
        {
            var log = new Log { Inicio = At(RegistroTipo.Inicio, 6, 8), Fin = At(RegistroTipo.Fin, 6, 16) };
            // Two paired pauses of 15 and 30 minutes give 45 minutes, and 8 hours minus 45 minutes
            // gives 07:15:00.
            log.Pausas.AddRange(new[] { At(RegistroTipo.InicioPausa, 6, 10), At(RegistroTipo.FinPausa, 6, 10, 15), At(RegistroTipo.InicioPausa, 6, 13), At(RegistroTipo.FinPausa, 6, 13, 30) });
            log.ComputePuasas();

            Assert.Equal(("00:45:00", "07:15:00"), (log.TiempoPausas, log.Total));
        }

        /// <summary>
        /// An exit at 22:00 + 4 h lands at 02:00 on the next day, shown with a +1 day offset.
        /// </summary>
        [Fact]
        public void Log_EndOnALaterDayShowsTheOffset() =>
            Assert.Equal("02:00:00 +1", new Log { Inicio = At(RegistroTipo.Inicio, 6, 22), Fin = At(RegistroTipo.Fin, 7, 2) }.FinString);

        [Theory]
        [InlineData(0, "02:03:04", "02:03")]
        [InlineData(1, "26:03:04", "26:03")]
        public void TimeUtils_WritesHoursPastADay(int days, string full, string shortText)
        {
            // One day and two hours is written as 26 hours rather than wrapping back to 02.
            var span = new TimeSpan(days, 2, 3, 4);

            Assert.Equal((full, shortText), (span.ToWTAString(), span.ToShortWTAString()));
        }

        [Fact]
        public void JSONEpochConverter_WritesAndReadsEpochMilliseconds()
        {
            var utc = new DateTime(2024, 5, 6, 16, 0, 0, DateTimeKind.Utc);
            var millis = new DateTimeOffset(utc).ToUnixTimeMilliseconds();

            // A local time serialises to the instant's epoch milliseconds, and deserialising
            // yields the same instant as a UTC DateTime.
            Assert.Equal(millis, (long)JObject.Parse(JsonConvert.SerializeObject(new Registro { Fecha = utc.ToLocalTime() }))["Fecha"]);
            Assert.Equal(utc, JsonConvert.DeserializeObject<Registro>($"{{\"Fecha\":{millis}}}").Fecha);
        }

        [Fact]
        public void Registro_PostsTheServerNames()
        {
            // The record takes its session, company and action from the saved settings, so the
            // profile is saved first.
            AppSettings.SaveProfile(JsonConvert.DeserializeObject<Profile>(ProfileJson));
            var registro = new Registro { ITipo = 2, RTipo = RegistroTipo.FinPausa };
            var json = JObject.Parse(JsonConvert.SerializeObject(registro));

            // Id and Incidencia are left out until they are set, as the lines below check.
            Assert.Equal(new[] { "Direccion", "Fecha", "Firma", "Foto", "Location", "MotivoPausa", "Tipo", "UserId", "fechahora", "idEmpresa", "sAction", "sPin", "sSerial", "sSesion", "sVersion" }, Names(registro));
            // Tipo is written from ITipo (2), and sSesion and idEmpresa come from the saved
            // profile.
            Assert.Equal(("postReport", "s-123", 5, 2), ((string)json["sAction"], (string)json["sSesion"], (int)json["idEmpresa"], (int)json["Tipo"]));
            registro.RemoteId = 1001;
            registro.Incidencia = new Incidencia();
            Assert.Contains("Id", Names(registro));
            Assert.Contains("Incidencia", Names(registro));
        }

        [Fact]
        public void AuthAction_PostsTheServerNames()
        {
            Assert.Equal(new[] { "IdUsuario", "iId", "idEmpresa", "sAction", "sCodigo", "sEmpresa", "sGCM", "sLinea", "sPin", "sSistema", "sText", "sUsuario", "sVersion" }, Names(new AuthAction()));
            // sLinea defaults to wta on every new AuthAction.
            Assert.Equal("wta", (string)JObject.FromObject(new AuthAction())["sLinea"]);
        }

        [Fact]
        public void Profile_ReadsTheServerNames()
        {
            var profile = JsonConvert.DeserializeObject<Profile>(ProfileJson);

            Assert.Equal((7, 5, "ACME", "Ana", true, false, "s-123", true, true), (profile.UserId, profile.EmpresaId, profile.Empresa, profile.Usuario, profile.FotoRequiered, profile.FirmaRequiered, profile.Sesion, profile.IsAdmin, profile.IsValid));
            Assert.Equal(("startH", "08:00", "Médico", 3), (profile.Parameters[0].Clave, profile.Parameters[0].Value, profile.Actividades[1].Nombre, profile.CurrentRegistro.ITipo));
        }

        [Fact]
        public void SaveProfile_CopiesTheProfileAndNullEndsTheSession()
        {
            // IsModeOffice is set first to show that ending the session with a null profile leaves
            // it on.
            AppSettings.IsModeOffice = true;
            AppSettings.SaveProfile(JsonConvert.DeserializeObject<Profile>(ProfileJson));
            Assert.Equal(("s-123", 7, 5, "ACME", "Ana", true, true, "Médico"), (AppSettings.Sesion, AppSettings.UserId, AppSettings.EmpresaId, AppSettings.Empresa, AppSettings.Usuario, AppSettings.IsAdmin, AppSettings.FotoRequiered, AppSettings.Actividades[1].Nombre));

            AppSettings.SaveProfile(null);
            Assert.True(string.IsNullOrEmpty(AppSettings.Sesion));
            Assert.Equal((0, false, true), (AppSettings.EmpresaId, AppSettings.IsAdmin, AppSettings.IsModeOffice));
        }
    }
}
