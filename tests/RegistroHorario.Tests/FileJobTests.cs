using RegistroHorario.Data;
using RegistroHorario.Models;
using SkiaSharp;
using static RegistroHorario.Tests.AccountErrorJobTests;
using static RegistroHorario.Tests.ScreenText;

namespace RegistroHorario.Tests
{
    /// <summary>
    /// Job 21: the Android file helper opening a file externally: a signature viewed from the history is shared with its
    /// transparent pixels turned white. (The picked file reaching the caller: AndroidHeadTests.)
    /// </summary>
    public class FileJobTests
    {
        [Fact]
        public void ViewedSignature_IsOpenedExternally_WithItsTransparentPixelsWhite()
        {
            using var s = new StandIns(Accounts);
            using (var signature = new SKBitmap(2, 1))
            {
                signature.SetPixel(0, 0, SKColors.Transparent);
                signature.SetPixel(1, 0, SKColors.Black);
                // The folder name 5 matches the EmpresaId of the seeded profile.
                Directory.CreateDirectory(Path.Combine(s.Dir, "data.files", "5"));
                File.WriteAllBytes(Path.Combine(s.Dir, "data.files", "5", "firma_1.png"), signature.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            using var phone = s.Boot(() =>
            {
                AppSettings.SaveProfile(new Profile { Sesion = "s1", UserId = 8, EmpresaId = 5, Empresa = "ACME", Usuario = "Bea" });
                // Wait blocks until the inserts finish, so the history already holds the day when
                // the app shows it.
                DBManager.Shared.InsertAllAsync(new[]
                {
                    new Registro { Fecha = DateTime.Today.AddHours(9), RTipo = RegistroTipo.Inicio, Firma = "firma_1.png", IsSynced = true },
                    new Registro { Fecha = DateTime.Today.AddHours(17), RTipo = RegistroTipo.Fin, IsSynced = true },
                }).Wait();
            });

            phone.Tab("Historial");
            Tap(phone, "item: 09:00");
            Tap(phone, "row: Entrada");
            phone.Answer("Ver adjunto");

            // The file is opened with a VIEW intent through the app's file provider URI and the
            // image/png type.
            Assert.Contains("opened: android.intent.action.VIEW content://com.registrohorario.app.fileprovider/files/firma_1.png image/png", phone.Screen());
            using var shared = SKBitmap.Decode(Path.Combine(phone.DataDir, "files", "firma_1.png"));
            // Pixel 0 was transparent and must now be white, while the black pixel stays as it
            // was.
            Assert.Equal((SKColors.White, SKColors.Black), (shared.GetPixel(0, 0), shared.GetPixel(1, 0)));
        }
    }
}
