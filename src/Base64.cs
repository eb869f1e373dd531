/*
 * Converts between bytes and Base64 text using the standard 64-character alphabet, with table
 * index 64 ('=') as padding. The string overloads wrap the byte versions with UTF-8 conversion.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

internal class Base64  {

    private const string BASE64_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";
    public const string version = "1.0.0";

    public static string encode(string data) 
    {
        byte[] str = Encoding.UTF8.GetBytes(data);

        return encodeByteArray(str);
    }
    public static string encodeByteArray(byte[] data)
    {
        string result = System.String.Empty;
        uint[] temp = new uint[4];
        uint[] outBytes = new uint[4];

	    for ( int i = 0; i < data.Length; ) 
        {
            int len; 
		    if (data.Length - i < 3)
                len = data.Length - i;
            else
                len = 3;

            // A short final group is zero-filled, so "M" is read as 77, 0, 0.
            for (int j = 0; j < 3; j++)
                temp[j] = j < len ? data[i+j] : 0u;
		
		    i += len;

            // Three bytes become four 6-bit table indices; for "M", 77 >> 2 = 19 ('T') and (77 &
            // 3) << 4 = 16 ('Q').
            outBytes[0] = ( temp[0] & 0xFC ) >> 2;
            outBytes[1] = ( temp[0] & 0x03 ) << 4 | temp[1] >> 4;
            outBytes[2] = ( temp[1] & 0x0F ) << 2 | temp[2] >> 6;
            outBytes[3] = ( temp[2] & 0x3F );

            // Positions with no input byte are set to 64, the '=' entry, so "M" encodes as "TQ==".
            for (int j = len; j < 3; j++)
                outBytes[j + 1] = 64;

		    for (int j = 0; j < outBytes.Length; j++) 
            {
				int index = (int)outBytes[j];

				if (index >= 0 && index < BASE64_CHARS.Length)
					result += BASE64_CHARS[index];
		    }
	    }
	
	    return result;
    }
    public static string decode(string data)
    {
        byte[] result = decodeToByteArray(data);

        return Encoding.UTF8.GetString(result);
    }
    public static byte[] decodeToByteArray(string data)
    {
        List<byte> result = new List<byte>();
        byte[] temp = new byte[4];
        byte[] outBytes = new byte[3];

        // Each four-character group yields up to three bytes, and '=' maps back to index 64.
        for (int i = 0; i < data.Length; i += 4)
        {
            for (int j = 0; j < 4 && i + j < data.Length; j++)
            {
                temp[j] = (byte)(BASE64_CHARS.IndexOf(data[i+j]));
            }

            outBytes[0] = (byte)( ( temp[0] << 2 ) + ( ( temp[1] & 0x30 ) >> 4 ) );
            outBytes[1] = (byte)( ( ( temp[1] & 0xF ) << 4 ) + ( ( temp[2] & 0x3C ) >> 2 ) );
            outBytes[2] = (byte)( ( ( temp[2] & 0x3 ) << 6 ) + temp[3] );

            // Output stops at the first padding index after the current byte, so "TQ==" (19, 16,
            // 64, 64) yields only the byte 77.
            for (int j = 0; j < outBytes.Length; j++)
            {
                if (temp[j + 1] == 64)
                    break;

                result.Add( outBytes[j] );
            }
        }

        return result.ToArray();
    }
}
