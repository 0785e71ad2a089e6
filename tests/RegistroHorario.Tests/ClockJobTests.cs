using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using RegistroHorario.Data;
using RegistroHorario.Device;
using static RegistroHorario.Tests.ScreenText;

namespace RegistroHorario.Tests
{
    /// <summary>The clock: clock in, pause with a reason, resume, clock out; restart mid-day; pending records; the widget; the changeState intent.</summary>
    public class ClockJobTests
    {
        /// <summary>
        /// Company ids 5, 6 and 9 double as the folder names under data.files where attachments
        /// land, which the attachment theory checks through its companyId argument.
        /// </summary>
        internal const string Data = """
            { "companies": [
              { "id": 5, "name": "ACME", "activities": [ { "id": 1, "name": "Comida" }, { "id": 2, "name": "Médico" } ],
                "users": [ { "id": 7, "name": "Ana", "serial": "SERIAL-1", "datetime": "2024-05-06T18:00:00" } ] },
              { "id": 6, "name": "GLOBEX", "photo": true, "location": true,
                "users": [ { "id": 11, "name": "Berta", "serial": "SERIAL-2", "datetime": "2024-05-06T18:00:00" } ] },
              { "id": 9, "name": "HOOLI", "signature": true, "location": true,
                "parameters": { "startH": "08:00", "endH": "17:00", "totalH": "08:00", "weekdays": "1,2,3,4,5", "notifs": "t" },
                "users": [ { "id": 14, "name": "Hugo", "serial": "SERIAL-5", "datetime": "2024-05-06T18:00:00" } ] } ] }
            """;

        /// <summary>
        /// Records come back in posting order, so tests index them by position: entry first, then
        /// pause start, pause end and exit.
        /// </summary>
        internal static JsonArray Records(StandIns s) => JsonNode.Parse(s.Records()).AsArray();

        /// <summary>The clock's times on screen: worked, entry, pause, exit.</summary>
        static string[] Times(string screen) => Regex.Matches(screen, @"label: (\d\d:\d\d(:\d\d)?|--:--)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

        /// <summary>
        /// Fecha travels as epoch milliseconds, so it is converted to local time before being
        /// compared with the HH:mm texts on screen.
        /// </summary>
        static DateTime At(JsonNode record) => DateTimeOffset.FromUnixTimeMilliseconds((long)record["Fecha"]).LocalDateTime;

        /// <summary>Today's records in the phone's database: type and whether synced.</summary>
        internal static string Stored() => string.Join(",", Task.Run(() => DBManager.Shared.GetRegistrosAsync(false)).Result
            .Where(r => r.Fecha.Date == DateTime.Today).Select(r => $"{r.RTipo} {r.IsSynced}"));

        [Fact]
        public void ClockInPauseWithReasonResumeAndClockOut()
        {
            using var s = new StandIns(Data);
            using var phone = s.Boot();
            Activate(phone, "ACME", "SERIAL-1");
            Tap(phone, "Iniciar");
            phone.Answer("Continuar");
            // Waiting over a second puts the pause at least one second after the entry, so the
            // worked time and the pause counter are non-zero.
            Thread.Sleep(1200);
            Tap(phone, "Pausa");
            phone.Answer("Médico");
            phone.Answer("Continuar");
            var paused = Times(phone.Screen());
            // Polls for at most 50 × 100 ms (5 s) until the pause counter has moved past an empty
            // or zero value.
            for (var i = 0; i < 50 && paused[2] is "--:--" or "00:00:00"; i++, Thread.Sleep(100)) paused = Times(phone.Screen());
            Tap(phone, "Continuar");
            phone.Answer("Continuar");
            Thread.Sleep(1200);
            Tap(phone, "Finalizar");
            phone.Answer("Continuar");

            var r = Records(s);
            // Tipo 0 to 3 follow the stored types Inicio, InicioPausa, FinPausa and Fin that are
            // checked two lines below.
            Assert.Equal("0 1 2 3", string.Join(" ", r.Select(x => x["Tipo"])));
            // Both the pause start and the pause end carry the chosen activity, here id 2 named
            // Médico.
            Assert.Equal("2 Médico|2 Médico", string.Join("|", r.Skip(1).Take(2).Select(x => $"{x["Body"]["Location"]["IdPause"]} {x["Body"]["Location"]["NamePause"]}")));
            Assert.Equal("Inicio True,InicioPausa True,FinPausa True,Fin True", phone.InApp(Stored));
            // The pause counter was read during the pause after polling, so it lies between 1 and
            // 9 seconds.
            Assert.Matches(@"^00:00:0[1-9]$", paused[2]);
            var times = Times(phone.Screen());
            Assert.Contains("button: Iniciar", phone.Screen());
            // The entry time is shown as HH:mm and the exit time with seconds.
            Assert.Equal([At(r[0]).ToString("HH:mm"), At(r[3]).ToString("HH:mm:ss")], [times[1], times[3]]);
            // Worked time is exit minus entry minus the pause length; for example entry 10:00:00,
            // pause 10:00:01 to 10:00:03 and exit 10:00:05 give 3 s, with −1 to +2 s allowed for
            // the ticking counter.
            var worked = At(r[3]) - At(r[0]) - (At(r[2]) - At(r[1]));
            Assert.InRange(worked - TimeSpan.Parse(times[0]), TimeSpan.FromSeconds(-1), TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// The attachment argument names both the button path and the Body property that holds the
        /// posted file name.
        /// </summary>
        [Theory]
        [InlineData("GLOBEX", "SERIAL-2", "Foto", "6")]
        [InlineData("HOOLI", "SERIAL-5", "Firma", "9")]
        public void ClockInTakesThePhotoOrSignatureAndLocationTheProfileAsksFor(string company, string serial, string attachment, string companyId)
        {
            using var s = new StandIns(Data);
            using var phone = s.Boot();
            Activate(phone, company, serial);
            // The location fix is set before Iniciar because both of these companies require
            // location.
            phone.Location(40.4, -3.7);
            Tap(phone, "Iniciar");
            // A photo is taken through the camera icon and confirmed, while a signature is drawn
            // on the pad and continued.
            Tap(phone, attachment == "Foto" ? "icon [f030]" : "signature pad");
            Tap(phone, attachment == "Foto" ? "Confirmar" : "Continuar");

            var body = Records(s).Single()["Body"];
            Assert.Equal("40.4 -3.7", $"{body["Location"]["Latitude"]} {body["Location"]["Longitude"]}");
            Assert.Single(Directory.GetFiles(Path.Combine(s.Dir, "data.files", companyId), Path.GetFileName((string)body[attachment]), SearchOption.AllDirectories));
            Assert.Contains("button: Pausa", phone.Screen());
        }

        [Fact]
        public void WithoutALocationFixClockInAndPauseShowTheLocationSheetAndRecordNothing()
        {
            using var s = new StandIns(Data);
            // dir carries the data directory out of the using block so that the restart reuses the
            // same phone state.
            string dir;
            using (var phone = s.Boot())
            {
                Activate(phone, "HOOLI", "SERIAL-5");
                Tap(phone, "Iniciar");
                // HOOLI requires location and no fix has been set yet, so clocking in stops at the
                // location sheet.
                Assert.Contains("sheet: No se ha podido obtener la ubicación", phone.Screen());
                phone.Answer("Cancelar");
                Assert.Contains("button: Iniciar", phone.Screen());
                // Cancelling the sheet posts nothing, and the clock stays on Iniciar.
                Assert.Empty(Records(s));

                phone.Location(40.4, -3.7);
                Tap(phone, "Iniciar");
                Tap(phone, "signature pad");
                Tap(phone, "Continuar");
                dir = phone.DataDir;
            }

            // Restarted, the phone has no fix yet.
            using var again = s.Boot(dataDir: dir);
            // The restarted phone has no fix again, so Pausa shows the same sheet and the earlier
            // entry stays the only record.
            Tap(again, "Pausa");
            Assert.Contains("sheet: No se ha podido obtener la ubicación", again.Screen());
            again.Answer("Cancelar");
            Assert.Single(Records(s));
        }

        [Fact]
        public void RestartMidDayRestoresStateAndCounters()
        {
            using var s = new StandIns(Data);
            string dir;
            using (var phone = s.Boot())
            {
                Activate(phone, "ACME", "SERIAL-1");
                Tap(phone, "Iniciar");
                phone.Answer("Continuar");
                // Waiting 1.5 s makes the worked counter at least one second when the pause
                // begins.
                Thread.Sleep(1500);
                Tap(phone, "Pausa");
                phone.Answer("Comida");
                phone.Answer("Continuar");
                dir = phone.DataDir;
            }
            using var again = s.Boot(dataDir: dir);
            // Polls for at most 5 s until the restored pause time replaces the placeholder.
            for (var i = 0; i < 50 && Times(again.Screen())[2] == "--:--"; i++) Thread.Sleep(100);
            var r = Records(s);
            var screen = again.Screen();
            var times = Times(screen);
            Assert.Contains("button: Continuar", screen);
            // While paused, the worked counter is frozen at the span from the entry to the pause
            // start, formatted as hh:mm:ss.
            Assert.Equal((At(r[1]) - At(r[0])).ToString(@"hh\:mm\:ss"), times[0]);
            Assert.Equal(At(r[0]).ToString("HH:mm"), times[1]);
            Assert.NotEqual("--:--", times[2]);
        }

        [Fact]
        public void OfflineClockingStaysPendingUntilSyncedFromTheGreeting()
        {
            using var s = new StandIns(Data);
            using var phone = s.Boot();
            Activate(phone, "ACME", "SERIAL-1");
            // Going offline makes the post fail, so the entry is kept locally as unsynced.
            phone.Offline();
            Tap(phone, "Iniciar");
            phone.Answer("Continuar");
            // The ellipse marks pending records. It is expected while Inicio is unsynced and gone
            // after the sync.
            Assert.Contains("ellipse", phone.Screen());
            Assert.Empty(Records(s));
            Assert.Equal("Inicio False", phone.InApp(Stored));

            phone.Online();
            // Tapping the greeting with pending records raises the information alert that offers
            // to sync them.
            Tap(phone, "¡Hola, Ana!");
            Assert.Contains("alert: Información / Hay registros pendientes", phone.Screen());
            phone.Answer("Sincronizar");
            Assert.Equal("0", string.Join(" ", Records(s).Select(x => x["Tipo"])));
            Assert.DoesNotContain("ellipse", phone.Screen());
            Assert.Equal("Inicio True", phone.InApp(Stored));
        }

        [Fact]
        public void TheWidgetShowsTheWorkingStateWithItsStartThenThePause()
        {
            using var s = new StandIns(Data);
            using var phone = s.Boot();
            Activate(phone, "ACME", "SERIAL-1");
            Tap(phone, "Iniciar");
            phone.Answer("Continuar");
            var working = phone.Screen();
            // The element number is taken from the saved working screen, so that screen's widget
            // text stays available for the first assertion.
            phone.Tap(Number(working, "Pausa"));
            phone.Answer("Comida");
            phone.Answer("Continuar");

            var start = At(Records(s)[0]).ToString("HH:mm");
            // The widget shows the state, the start time and the counter. No wait happens between
            // the steps, so the counter still reads 00:00:00.
            Assert.Contains($"* widget Widget: Jornada iniciada | {start} | 00:00:00", working);
            Assert.Contains($"* widget Widget: Jornada en pausa | {start} | 00:00:00", phone.Screen());
        }

        [Fact]
        public void ChangeStateIntentPlaysPausesResumesAndStops()
        {
            using var s = new StandIns(Data);
            using var phone = s.Boot();
            Activate(phone, "ACME", "SERIAL-1");
            foreach (var change in new[] { "play", "pause", "resume", "stop" })
            {
                // Each intent is followed by whatever prompts it raises. A sheet gets the activity
                // Comida, the Información sync offer is cancelled and any other alert is
                // continued.
                phone.Intent(new Dictionary<string, string> { ["changeState"] = change });
                // Each change asks as a tap would, then offers the pending-records sync.
                for (string d; (d = phone.Screen().Split('\n').FirstOrDefault(l => l.StartsWith("alert:") || l.StartsWith("sheet:"))) != null;)
                    phone.Answer(d.StartsWith("sheet:") ? "Comida" : d.Contains("Información") ? "Cancelar" : "Continuar");
            }
            // The four intents post the same four record types as tapping the buttons, and the
            // clock ends back on Iniciar.
            Assert.Equal("0 1 2 3", string.Join(" ", Records(s).Select(x => x["Tipo"])));
            Assert.Contains("button: Iniciar", phone.Screen());
        }
    }
}
