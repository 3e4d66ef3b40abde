/*
 * Compresses text as GZip of its UTF-8 bytes carried in Base64, and back.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace LWFileServer.Models
{
    public class CompressionHelper
    {
        public static string Compress(string txt)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(txt);
            using (MemoryStream ms = new MemoryStream())
            {
                // The GZipStream must be disposed before ToArray so it writes its final block and
                // footer. Disposing also closes ms, and ToArray still works on a closed
                // MemoryStream.
                using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
                    gz.Write(bytes, 0, bytes.Length);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Reverses Compress. Bad Base64 throws FormatException, and bytes that are not GZip data
        /// throw InvalidDataException.
        /// </summary>
        public static string DeCompress(string txt)
        {
            using (GZipStream gz = new GZipStream(new MemoryStream(Convert.FromBase64String(txt)), CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(gz, Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
