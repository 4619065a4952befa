/*
 * Combines the given image files into one PDF at the target path and asynchronously returns a
 * string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torlelia.Dorlavan.Core
{
    public interface IPdfService
    {
        Task<string> SaveImageAsPdf(IEnumerable<string> imagePaths, string pdfFilePath);
    }
}
