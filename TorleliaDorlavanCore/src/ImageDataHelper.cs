/*
 * Converts between streams, byte arrays and Base64 text. A stream is read from its current
 * position to its end in 16 KB chunks; invalid Base64 input makes FromBase64String throw
 * FormatException.
 */
using System;
using System.IO;

namespace Torlelia.Dorlavan.Core
{
    public static class ImageDataHelper
    {
        public static byte[] ToByteArray(this Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                // Read returns 0 only at the end of the stream, which ends the loop.
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }

                return ms.ToArray();
            }
        }

        public static string ToBase64String(this byte[] input)
        {
            return Convert.ToBase64String(input);
        }

        public static byte[] ToByteArray(this string input)
        {
            return Convert.FromBase64String(input);
        }
    }
}
