/*
 * Encodes strings by combining UTF-8, zlib compression, a repeating-key XOR with an MD5 digest,
 * and Base64, with a matching decode method for each encoding. GetBase64ZipXorString and
 * GetUnZipBase64DecodeXorString XOR with the raw 16-byte digest. GetSecureString and
 * GetSequrityDataFromServer XOR with the UTF-8 bytes of the 32-character hex digest, so data from
 * one pair cannot be decoded by the other. Encoders emit text through Base64.encodeByteArray, and
 * decoders read it with Convert.FromBase64String.
 */
using System;
using System.IO;
using System.Text;
using Jalvivio.Common.Utils.Zlib;
using System.Security.Cryptography;

internal static class ZipUtils
{
    /// <summary>
    /// Encoding used to turn the key string into bytes before hashing in md5Hash.
    /// </summary>
    static Encoding enc = new ASCIIEncoding();

    /// <summary>
    /// Streams the input through ZOutputStream in 1024-byte chunks. The result is read with ToArray
    /// after PFlush, and the return value is taken before the finally block closes the streams.
    /// </summary>
    public static byte[] GetZipBytes(byte[] bufToZip)
    {
        MemoryStream ms = null;
        MemoryStream bytesCompressedMemoryStream = null;
        ZOutputStream gzip = null;
        try
        {
            ms = new MemoryStream(bufToZip, 0, bufToZip.Length, false);
            bytesCompressedMemoryStream = new MemoryStream();
            gzip = new ZOutputStream(bytesCompressedMemoryStream, zlibConst.Z_DEFAULT_COMPRESSION);
            int count;
            byte[] buf = new byte[1024];
            while ((count = ms.Read(buf, 0, 1024)) > 0)
            {
                gzip.Write(buf, 0, count);
            }
            gzip.PFlush();
            return bytesCompressedMemoryStream.ToArray();
        }
        finally
        {
            if (gzip != null) gzip.PClose();
            if (bytesCompressedMemoryStream != null) bytesCompressedMemoryStream.Close();
            if (ms != null) ms.Close();
        }
    }

    /// <summary>
    /// Reverses GetZipBytes by reading decompressed data in 1024-byte chunks until read returns 0
    /// or less.
    /// </summary>
    public static byte[] GetUnZipBytes(byte[] byteData)
    {
        ZInputStream readGz = null;
        MemoryStream writer = null;
        try
        {
            readGz = new ZInputStream(new MemoryStream(byteData, 0, byteData.Length));
            writer = new MemoryStream();
            int count;
            byte[] buffer = new byte[1024];
            while ((count = readGz.read(buffer, 0, 1024)) > 0)
            {
                writer.Write(buffer, 0, count);
            }
            writer.Seek(0, SeekOrigin.Begin);
            return writer.ToArray();
        }
        finally
        {
            if (readGz != null) readGz.Close();
            if (writer != null) writer.Close();
        }
    }

    public static string GetBase64ZipString(string data)
    {
        byte[] gzip = GetZipBytes(Encoding.UTF8.GetBytes(data));                        // string -> utf8 ->zip
        return Base64.encodeByteArray(gzip);                                            // zip -> base64
    }

    public static byte[] md5Hash(string str)
    {
        MD5 service = new MD5CryptoServiceProvider();
        byte[] h = service.ComputeHash(enc.GetBytes(str));
        return h;
    }

    /// <summary>
    /// Formats each digest byte as two lowercase hex digits, so the 16-byte MD5 result becomes a
    /// 32-character string.
    /// </summary>
    public static string md5HashString(string str)
    {
        var sBuilder = new StringBuilder();
        var arr = md5Hash(str);

        for (int i = 0; i < arr.Length; i++)
                sBuilder.Append(string.Format("{0:x02}", arr[i]));

        return sBuilder.ToString();
    }

    /// <summary>
    /// Changes array in place and returns the same array. The key repeats, with byte ix using
    /// hash[ix % hash.Length]; with a 16-byte key, byte 16 uses hash[0] again. XOR with the same
    /// key is its own inverse, so one call both encodes and decodes.
    /// </summary>
    private static byte[] xor(byte[] array, byte[] hash)
    {
        for (int ix = 0, i = 0; ix < array.Length; ix++, i++)
        {
            array[ix] = (byte)(array[ix] ^ hash[i % hash.Length]);
        }
        return array;
    }

	/// <summary>
	/// Compresses before the XOR, and GetUnZipBase64DecodeXorString runs the steps in reverse: XOR
	/// first, then decompress.
	/// </summary>
	public static string GetBase64ZipXorString(string data, string hash)
    {
        byte[] gzip = GetZipBytes(Encoding.UTF8.GetBytes(data));                        // string -> utf8 ->zip
        byte[] xzip = xor(gzip, md5Hash(hash));
        return Base64.encodeByteArray(xzip);                                            // zip -> base64
    }

    public static string GetUnZipBase64DecodeXorString(string data, string hash)
    {
        byte[] base64decode = Convert.FromBase64String(data);                           // base64 -> bytes
        byte[] xzip = xor(base64decode, md5Hash(hash));                                     // bytes -> zip
        return Encoding.UTF8.GetString(GetUnZipBytes(xzip));        // zip -> bytes -> utf8 -> string
    }

    public static string GetBase64XorString(string data, string hash)
    {
        byte[] bytes = xor(Encoding.UTF8.GetBytes(data), md5Hash(hash));                        // string -> utf8 
        return Base64.encodeByteArray(bytes);                                            // bytes -> base64
    }

    public static string GetBase64DecodeXorString(string data, string hash)
    {
        byte[] base64decode = Convert.FromBase64String(data);                           // base64 -> bytes
        return Encoding.UTF8.GetString(xor(base64decode, md5Hash(hash)));               // xor -> utf8 -> string
    }

    public static string GetUnZipBase64DecodeString(string data)
    {
        byte[] base64decode = Convert.FromBase64String(data);                           // base64 -> bytes
        return Encoding.UTF8.GetString(GetUnZipBytes(base64decode));        // zip -> bytes -> utf8 -> string
    }

    /// <summary>
    /// Skips compression and keys the XOR with the hex text of the digest, so each input byte is
    /// combined with an ASCII hex-digit byte from a 32-byte cycle.
    /// </summary>
    public static string GetSecureString(string data, string hash)
    {
        var tmp1 = Encoding.UTF8.GetBytes(data);
        var tmp2 = Encoding.UTF8.GetBytes(md5HashString(hash));
        
        var xzip = xor(tmp1, tmp2);       // string -> utf8 -> xor md5(hash)

        var tmp = Base64.encodeByteArray(xzip);
        return tmp;                                      // xor -> base64
    }

    /// <summary>
    /// Inverse of GetSecureString: the same hex-text key undoes the XOR, and the result is read as
    /// UTF-8.
    /// </summary>
    public static string GetSequrityDataFromServer(string data, string hash)
    {
        var tmp1 = Convert.FromBase64String(data);

        var tmp2 = Encoding.UTF8.GetBytes(md5HashString(hash));
        var tmp3 = xor(tmp1, tmp2);

        var str = Encoding.UTF8.GetString(tmp3);
        return str;                                     // base64 -> base64decode -> xor md5(hash)
    }

}
