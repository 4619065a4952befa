/*
 * Plain photo data; Patient is an int here, and Type defaults to "Foto".
 */
namespace Torlelia.Dorlavan.Core
{
    public class PatientPhoto
    {
        public string Data { get; set; }
        public int Patient { get; set; }
        public string FileName { get; set; }
        public string Type { get; set; } = "Foto";
    }
}
