using System.IO;
using System.Threading.Tasks;

namespace ZenneBex.Pages.Signature
{
    /// <summary>
    /// Implemented by the platform project: where a signature image goes, and writing it there.
    /// </summary>
    public interface ISign
    {
        /// <returns>A new image path.</returns>
        Task<string> Sign();
        Task<bool> Save(Stream image, string path);
    }
}
