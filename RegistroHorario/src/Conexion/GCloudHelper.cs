using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using RegistroHorario.Helpers;

namespace RegistroHorario.Conexion
{
    /// <summary>
    /// Photos and signatures in cloud storage, stored as objects named "{EmpresaId}/{file}" under
    /// the bucket address of the "UrlStorage" setting.
    /// </summary>
    public static class GCloudHelper
    {
        private const string sUrlStorage = "https://storage.googleapis.com/wta-adjuntos";

        private static readonly Lazy<HttpClient> _client = new Lazy<HttpClient>(() => new HttpClient());

        private static string ObjectUrl(string objectName) => $"{Preferences.Get("UrlStorage", sUrlStorage)}/{objectName}";

        /// <summary>
        /// Stores the local file under objectName; false when the storage does not take it.
        /// </summary>
        public static async Task<bool> Upload(string localPath, string objectName)
        {
            using var content = new ByteArrayContent(await File.ReadAllBytesAsync(localPath));
            using var response = await _client.Value.PutAsync(ObjectUrl(objectName), content);
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Downloads "{empresaId}/{fileName}" and shows it through the registered IFile. Throws
        /// when the file cannot be had.
        /// </summary>
        public static async Task GetAdjunto(string empresaId, string fileName)
        {
            var bytes = await _client.Value.GetByteArrayAsync(ObjectUrl($"{empresaId}/{fileName}"));
            await App.Services.GetRequiredService<IFile>().OpenFileExternallyAsync(new MemoryStream(bytes), fileName, bytes.Length);
        }
    }
}
