/*
 * Contract for reorienting a camera image stream and returning the result as bytes.
 */
using System.IO;
using System.Threading.Tasks;

namespace RegistroHorario.Helpers
{
    public interface IImageHelper
    {
        Task<byte[]> RotateCameraImageToProperOrientation(Stream imageData);
    }

}
