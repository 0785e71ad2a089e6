/*
 * Clocks in with a signature while offline, which leaves both the signature file and the record on
 * the phone. It then goes online and runs the OS jobs. The asserts check that the upload reached
 * the server's file folder, that the record names the uploaded file, and that the local copy is
 * gone.
 */
using static RegistroHorario.Tests.ScreenText;
namespace RegistroHorario.Tests
{
    /// <summary>The background jobs the OS runs: the sync (attachments to storage, records to the server) and the notifications job.</summary>
    public class SyncJobTests
    {
        [Fact]
        public void BackgroundJobsUploadTheSignatureAndSendThePendingRecord()
        {
            using var s = new StandIns(ClockJobTests.Data);
            using var phone = s.Boot();
            Activate(phone, "HOOLI", "SERIAL-5");
            phone.Location(40.4, -3.7);
            phone.Offline();
            Tap(phone, "Iniciar");
            Tap(phone, "signature pad");
            Tap(phone, "Continuar");
            var signature = phone.InApp(() => Directory.GetFiles(AppSettings.DocumentsFolder, "firma_*.png").Single());
            // While offline, nothing reaches the server.
            Assert.Empty(ClockJobTests.Records(s));

            phone.Online();
            phone.Jobs();
            var screen = phone.Screen();
            Assert.Contains("jobs: SyncJob, ScheduleNotificationsJob", screen);
            Assert.DoesNotContain("jobs failed", screen);
            var body = ClockJobTests.Records(s).Single()["Body"];
            Assert.Equal(Path.GetFileName(signature), (string)body["Firma"]);
            // The server keeps uploads under data.files, in a subfolder named 9.
            Assert.True(File.Exists(Path.Combine(s.Dir, "data.files", "9", (string)body["Firma"])));
            Assert.False(File.Exists(signature));
            Assert.Equal("Inicio True", phone.InApp(ClockJobTests.Stored));
        }
    }
}
