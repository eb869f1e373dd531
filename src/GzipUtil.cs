/*
 * Gzips a string's UTF-8 bytes and returns the result as Base64 text.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

internal class GzipUtil
{
    public static string CompressEncode(string json)
    {
        byte[] value = Encoding.UTF8.GetBytes(json);

        using (var output = new MemoryStream())
        {
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
            {
                gzip.Write(value, 0, value.Length);
            }
            // Disposing the gzip stream first writes its trailer, and ToArray still works after
            // that closes the MemoryStream.
            var bytes = output.ToArray();

            return System.Convert.ToBase64String(bytes);
        }
    }
}
