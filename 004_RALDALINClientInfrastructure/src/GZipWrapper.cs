/*
 * The public Compress and DeCompress pass text straight to Encrypt and Decrypt in
 * Raldalin.DESEncrypt.DESEncrypt, so a value from Compress must be read back with DeCompress. Two
 * private helpers do real gzip work. One UTF-8-encodes text into a gzip stream, and the other
 * inflates a gzip stream back into UTF-8 text.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace RALDALIN.Client.Infrastructure
{
    public class GZipWrapper
    {
        /// <summary>
        /// Returns the Raldalin.DESEncrypt output, not gzip data. DeCompress expects text produced by
        /// this method.
        /// </summary>
        public static string Compress(string str)
        {
            return Encrypt(str);
        }

        /// <summary>
        /// leaveOpen true keeps ms usable after the gzip stream closes. Close writes the final gzip
        /// block, so the returned stream, a view over ms's buffer limited to its length, holds
        /// complete data.
        /// </summary>
        private static MemoryStream ZipCompress(string str)
        {           
            byte[] buffer = Encoding.UTF8.GetBytes(str);
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream stream = new GZipStream(ms, CompressionMode.Compress, true))
                {
                    stream.Write(buffer, 0, buffer.Length);
                    stream.Close();           
                    return new MemoryStream(ms.GetBuffer(), 0, (int)ms.Length);
                }
            }
        }

        public static string DeCompress(string str)
        {
            return Decrypt(str);
        }

        /// <summary>
        /// Reads the gzip stream in 100-byte chunks until Read returns 0, then decodes all the
        /// bytes as UTF-8. Disposing the GZipStream also closes the input stream.
        /// </summary>
        private static string ZipDecompress(Stream stream)
        {
            byte[] buffer = new byte[100];
            int count = 0;
            using (GZipStream gn = new GZipStream(stream, CompressionMode.Decompress))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    while ((count = gn.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        ms.Write(buffer, 0, count);
                    }
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
        }

        private static string Encrypt(string str)
        {
            return Raldalin.DESEncrypt.DESEncrypt.Encrypt(str);
        }

        private static string Decrypt(string str)
        {
            return Raldalin.DESEncrypt.DESEncrypt.Decrypt(str);
        }
    }
}
