using System.Text.Json.Nodes;
using RegistroHorario.Data;
using RegistroHorario.Device;
using RegistroHorario.Models;

namespace RegistroHorario.Tests
{
    /// <summary>History, day detail, attachments, incidents and the week report (jobs 10-12).</summary>
    public class HistoryJobTests
    {
        /// <summary>
        /// KioskJobTests reuse this data and Activate, including the office login with kiosko and
        /// 1234.
        /// </summary>
        internal const string Data = """
        { "companies": [ { "id": 5, "name": "ACME", "activities": [ { "id": 1, "name": "Comida" } ],
            "users": [ { "id": 10, "name": "Dora", "serial": "S-10", "datetime": "2024-05-06T18:00:00" } ],
            "offices": [ { "id": 27, "name": "Kiosko", "user": "kiosko", "password": "1234",
              "workers": [ { "id": 9, "name": "Eva", "device": 42 },
                { "id": 456, "name": "Luis", "serial": "S456", "device": 100123, "datetime": "2024-05-06T18:00:00" } ] } ] } ] }
        """;

        /// <summary>Boots a phone and activates it by serial (office: kiosk user and password) as the user does.</summary>
        internal static Phone Activate(StandIns s, bool office = false)
        {
            // The caller owns the returned phone and disposes of it.
            var phone = s.Boot();
            // A password is passed only for the office login. A serial activation passes null.
            ScreenText.Activate(phone, "ACME", office ? "kiosko" : "S-10", office ? "1234" : null);
            return phone;
        }

        // A 09:00-17:00 day three days ago (Entrada with a stored photo, Salida with a signature the storage lacks)
        // and one ten days ago, as an earlier run leaves them.
        static void SeedDays()
        {
            // The day ten days ago falls outside the eight-day history, which the first test
            // checks is not listed.
            foreach (var day in new[] { DateTime.Today.AddDays(-10), DateTime.Today.AddDays(-3) })
                DBManager.Shared.InsertAllAsync(new[]
                {
                    new Registro { Fecha = day.AddHours(9), RTipo = RegistroTipo.Inicio, ITipo = 0, IsSynced = true, Foto = "foto_10_1.jpg" },
                    new Registro { Fecha = day.AddHours(17), RTipo = RegistroTipo.Fin, ITipo = 3, IsSynced = true, Firma = "firma_10_2.png" },
                }).Wait();
        }

        static void SeedMondayAndSunday()
        {
            // (DayOfWeek + 6) % 7 counts the days since Monday: Wednesday (3) gives 2 and Sunday
            // (0) gives 6, so the result is always this week's Monday.
            var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            // Monday and Monday + 6 are the first and last bars of the week chart.
            foreach (var day in new[] { monday, monday.AddDays(6) })
                DBManager.Shared.InsertAllAsync(new[]
                {
                    new Registro { Fecha = day.AddHours(9), RTipo = RegistroTipo.Inicio, ITipo = 0, IsSynced = true },
                    new Registro { Fecha = day.AddHours(17), RTipo = RegistroTipo.Fin, ITipo = 3, IsSynced = true },
                }).Wait();
        }

        static Phone OpenDay(StandIns s, Action seed)
        {
            var phone = Activate(s);
            // Seeding runs inside the app so that the records go into that phone's database.
            phone.InApp(seed);
            phone.Tab("Historial");
            // Tapping the first Entrada text opens the first listed day.
            phone.Tap(ScreenText.Number(phone.Screen(), "Entrada"));
            return phone;
        }

        [Fact]
        public void HistoryListsTheLastEightDaysAndTheDayDetail()
        {
            using var s = new StandIns(Data);
            using var phone = Activate(s);
            phone.InApp(SeedDays);
            phone.Tab("Historial");
            var screen = phone.Screen();
            // The trailing newline checks that the date stands alone on its own line as the day's
            // header.
            Assert.Contains($"{DateTime.Today.AddDays(-3):dd.MM.yy}\n", screen);
            Assert.DoesNotContain($"{DateTime.Today.AddDays(-10):dd.MM.yy}", screen);
            // A 09:00 to 17:00 day without pauses shows a pause time of 00:00:00 and a total of
            // 08:00:00.
            Assert.Contains("09:00 | Entrada | 00:00:00 | En pausa | 17:00:00 | Salida | 08:00:00 | Total", screen);

            phone.Tap(ScreenText.Number(screen, "Entrada"));
            screen = phone.Screen();
            Assert.StartsWith("=== <- LogDetailPage", screen);
            Assert.Contains("row: Entrada | 09:00:00", screen);
            Assert.Contains("row: Salida | 17:00:00", screen);
            Assert.Contains("label: 08:00:00", screen);
        }

        [Fact]
        public void AnAttachmentIsDownloadedFromStorageAndOpened()
        {
            using var s = new StandIns(Data);
            Directory.CreateDirectory(Path.Combine(s.Dir, "data.files", "5"));
            // These bytes are compared byte for byte with the phone's copy after the download.
            File.WriteAllBytes(Path.Combine(s.Dir, "data.files", "5", "foto_10_1.jpg"), [0xFF, 0xD8, 1, 2, 3]);
            using var phone = OpenDay(s, SeedDays);

            phone.Tap(ScreenText.Number(phone.Screen(), "row: Entrada"));
            phone.Answer("Ver adjunto");
            var screen = phone.Screen();
            Assert.Matches(@"opened: android.intent.action.VIEW content://\S+/foto_10_1.jpg image/jpeg", screen);
            // The downloaded photo is written under files in the phone's data directory before it
            // is opened.
            Assert.Equal([0xFF, 0xD8, 1, 2, 3], File.ReadAllBytes(Path.Combine(phone.DataDir, "files", "foto_10_1.jpg")));

            phone.Tap(ScreenText.Number(screen, "row: Salida"));
            phone.Answer("Ver adjunto");
            // firma_10_2.png was never placed in storage, so loading the Salida attachment ends in
            // the warning alert.
            Assert.Contains("alert: Aviso / No se ha podido cargar la imagen.", phone.Screen());
        }

        [Fact]
        public void AnIncidentOutOfRangeIsRefusedAndAGoodOneIsPostedAndStored()
        {
            using var s = new StandIns(Data);
            using var phone = Activate(s);
            // Clocking in and straight out gives today an Entrada and a Salida for the incident to
            // be checked against.
            phone.Tap(ScreenText.Number(phone.Screen(), "Iniciar"));
            phone.Answer("Continuar");
            phone.Tap(ScreenText.Number(phone.Screen(), "Finalizar"));
            phone.Answer("Continuar");
            phone.Tab("Historial");
            phone.Tap(ScreenText.Number(phone.Screen(), "Entrada"));
            phone.Tap(ScreenText.Number(phone.Screen(), "row: Entrada"));
            phone.Answer("Notificar incidencia");

            var screen = phone.Screen();
            phone.Type(ScreenText.Number(screen, "editor"), "Olvidé fichar");
            // 23:59 is later than today's Salida, so the new time is refused.
            phone.Type(ScreenText.Number(screen, "time:"), "23:59");
            phone.Tap(ScreenText.Number(screen, "Confirmar"));
            Assert.Contains("La nueva fecha no puede ser posterior al registro de Salida", phone.Screen());
            phone.Answer("OK");

            // The element numbers from the form screen still apply after the alert is dismissed.
            phone.Type(ScreenText.Number(screen, "time:"), "00:00");
            phone.Tap(ScreenText.Number(screen, "Confirmar"));
            phone.Answer("Continuar");
            Assert.Contains("00:00 | Entrada", phone.Screen());
            var posted = JsonNode.Parse(s.Records()).AsArray().Single(r => (int)r["Tipo"] == 0);
            // DateTime.Today has local kind, so this is local midnight expressed as epoch
            // milliseconds.
            Assert.Equal(new DateTimeOffset(DateTime.Today).ToUnixTimeMilliseconds(), (long)posted["Fecha"]);
            Assert.Equal("Olvidé fichar", (string)posted["Body"]["Incidencia"]["Description"]);
            // The stored entry must be synced, hold the server's Id as RemoteId and keep the
            // incident text.
            Assert.Equal($"True {posted["Id"]} Olvidé fichar", phone.InApp(() =>
            {
                var inicio = DBManager.Shared.GetRegistrosAsync().Result.Single(r => r.RTipo == RegistroTipo.Inicio);
                return $"{inicio.IsSynced} {inicio.RemoteId} {inicio.Incidencia.Description}";
            }));
        }

        [Fact]
        public void TheWeekReportShowsEightHoursForANineToFiveDay()
        {
            using var s = new StandIns(Data);
            using var phone = Activate(s);
            phone.InApp(SeedMondayAndSunday);
            phone.Tab("Semana");
            var screen = phone.Screen();
            var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            Assert.Contains($"label: {monday:dd.MM.yyyy} - {monday.AddDays(6):dd.MM.yyyy}", screen);
            // dddd gives the culture's day name. Monday must be the first bar and Sunday the last,
            // each with 8 hours.
            Assert.Contains($"chart: {monday:dddd}=8,", screen);
            Assert.EndsWith($", {monday.AddDays(6):dddd}=8", screen.Split('\n').Single(l => l.Contains("chart:")));
            Assert.Contains("09:00 - 17:00 | 08:00:00h", screen);
        }
    }
}
