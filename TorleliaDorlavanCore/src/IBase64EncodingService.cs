/*
 * Reads the file at a given path and returns it as a Base64 string.
 */
namespace Torlelia.Dorlavan.Core
{
    public interface IBase64EncodingService
    {
        string EncodeFileIntoBase64String(string filePath);
    }
}
