using System.Threading.Tasks;

namespace ZenneBex
{
    /// <summary>
    /// Implemented by the platform project: turns the score sheet's HTML into a PDF file and opens it.
    /// </summary>
    public interface IPDF
    {
        /// <returns>The path of the PDF file written.</returns>
        Task<string> toPDF(string html, string fileName);
        void openPDF(string path);
    }
}
