/*
 * Platform file operations: opening a stream or a source in an external app, picking a file by
 * optional MIME type, and locating downloaded files by name.
 */
using System.IO;
using System.Threading.Tasks;

namespace RegistroHorario.Helpers
{
    // Description: Interface with operations to manage system files
    public interface IFile
    {
        /// <summary>
        /// fileLength defaults to 0 when the caller omits it.
        /// </summary>
        Task OpenFileExternallyAsync(Stream fileStream, string fileName, long fileLength = 0);
        void OpenFileExternally(string fileSource, string fileName = null);
        Task<string> PickFile(string mime = null);
        Task<bool> TryOpenDownloadedFileAsync(string fileName);
        Task<string> GetDownloadedFilePathAsync(string fileName);
    }
}
