// Stand-in for the Android head project's dependency services: the score sheet's PDF and the
// signature images, written under the documents folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using ZenneBex.Misc;
using ZenneBex.Pages.Signature;

namespace ZenneBex.Host
{
    /// <summary>
    /// Turns the sheet's HTML into a PDF with wkhtmltopdf (Debian package wkhtmltopdf).
    /// </summary>
    public class HostPdf : IPDF
    {
        public async Task<string> toPDF(string html, string fileName)
        {
            string pdf = Path.Combine(FileManager.getDocumentDir(), "pdf", fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(pdf));
            string page = Path.ChangeExtension(pdf, ".html");
            File.WriteAllText(page, html);
            var start = new ProcessStartInfo("wkhtmltopdf", "--quiet --enable-local-file-access \"" + page + "\" \"" + pdf + "\"")
            {
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.Environment["QT_QPA_PLATFORM"] = "offscreen";
            using (var process = Process.Start(start))
            {
                await process.StandardError.ReadToEndAsync();
                await process.WaitForExitAsync();
            }
            return pdf;
        }

        public void openPDF(string path)
        {
            Console.WriteLine("(opens " + path + ")");
        }
    }

    /// <summary>
    /// A new PNG path for each signature, and the image written there.
    /// </summary>
    public class HostSign : ISign
    {
        public Task<string> Sign()
        {
            return Task.FromResult(Path.Combine(FileManager.getDocumentDir(), "signatures", Guid.NewGuid().ToString("N") + ".png"));
        }

        public async Task<bool> Save(Stream image, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path))
            {
                await image.CopyToAsync(file);
            }
            return true;
        }
    }
}
