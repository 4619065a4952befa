using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    /// <summary>
    /// Puts each scanned page image on a page of its own size in one PDF document.
    /// </summary>
    public class PdfService : IPdfService
    {
        /// <summary>
        /// Returns the written path, or an empty string when the document could not be made.
        /// </summary>
        public Task<string> SaveImageAsPdf(IEnumerable<string> imagePaths, string pdfFilePath)
        {
            return Task.Run(() =>
            {
                try
                {
                    using var document = new PdfDocument();
                    foreach (var imagePath in imagePaths)
                    {
                        using var image = XImage.FromFile(imagePath);
                        var page = document.AddPage();
                        page.Width = XUnit.FromPoint(image.PointWidth);
                        page.Height = XUnit.FromPoint(image.PointHeight);
                        using var graphics = XGraphics.FromPdfPage(page);
                        graphics.DrawImage(image, 0, 0, page.Width.Point, page.Height.Point);
                    }
                    document.Save(pdfFilePath);
                    return pdfFilePath;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            });
        }
    }
}
