/*
 * Opens a document from a URL, optionally local, and hands out temporary file names.
 */
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Core
{
    public interface IDocumentService
    {
        void OpenDocument(string url, bool isLocal = false);

        string GetTempFileName(string extensions = "");
    }
}
