// Stands in for the game's auth and game servers (not the real server): the encodings, read from
// the client's AuthServerConnector, Transport, ZipUtils and Base64.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
	/// <summary>
	/// The wire encodings the client uses: md5 hex of ASCII text, XOR with the ASCII bytes of an md5
	/// hex string, and Base64.
	/// </summary>
	public static class Codec
	{
		/// <summary>The key AuthServerConnector holds, as the code holds it.</summary>
		public const string AuthApiKey = "<EXTERNAL_API_KEY>";

		/// <summary>The key Transport holds, as the code holds it.</summary>
		public const string TransportApiKey = "YOUR_EXTERNAL_API_KEY";

		const string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

		/// <summary>md5 of the ASCII bytes of s, as 32 lower-case hex digits (like the client's Md5).</summary>
		public static string Md5Hex(string s)
		{
			byte[] hash = MD5.HashData(Encoding.ASCII.GetBytes(s));
			var sb = new StringBuilder(32);
			foreach (byte b in hash)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}

		/// <summary>XOR with the bytes of md5hex(hash), repeated (ZipUtils.GetSecureString).</summary>
		public static byte[] Xor(byte[] data, string hash)
		{
			byte[] key = Encoding.UTF8.GetBytes(Md5Hex(hash));
			var result = new byte[data.Length];
			for (int i = 0; i < data.Length; i++)
				result[i] = (byte)(data[i] ^ key[i % key.Length]);
			return result;
		}

		/// <summary>Base64(UTF-8(text) XOR md5hex(hash)): what the client posts and reads back.</summary>
		public static string Encode(string text, string hash)
		{
			return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text), hash));
		}

		/// <summary>The reverse of Encode, with a lenient Base64 decode.</summary>
		public static string Decode(string body, string hash)
		{
			return Encoding.UTF8.GetString(Xor(DecodeBase64(body), hash));
		}

		/// <summary>
		/// Base64 decode that ignores the unused bits of the last group (the client's encoder leaves
		/// stale bits there), padding, white space and line breaks. A space is read as '+', in case
		/// the body went through form decoding.
		/// </summary>
		public static byte[] DecodeBase64(string text)
		{
			var result = new List<byte>(text.Length * 3 / 4);
			int buffer = 0;
			int bits = 0;
			foreach (char c0 in text)
			{
				char c = c0 == ' ' ? '+' : c0;
				int v = Chars.IndexOf(c);
				if (v < 0)
				{
					if (c == '=' || char.IsWhiteSpace(c))
						continue;
					throw new FormatException("Not a Base64 character: " + c0);
				}
				buffer = (buffer << 6) | v;
				bits += 6;
				if (bits >= 8)
				{
					bits -= 8;
					result.Add((byte)(buffer >> bits));
					buffer &= (1 << bits) - 1;
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Splits the parameter text Transport builds ("[p1,p2]", parameters joined bare by their
		/// ToString text) into its parameters. Quoted strings lose their quotes; commas inside
		/// quotes, brackets or braces do not split.
		/// </summary>
		public static List<string> SplitParams(string text)
		{
			var result = new List<string>();
			string s = (text ?? string.Empty).Trim();
			if (s.StartsWith("[") && s.EndsWith("]"))
				s = s.Substring(1, s.Length - 2);
			if (s.Trim().Length == 0)
				return result;

			int depth = 0;
			bool quoted = false;
			var current = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (quoted)
				{
					if (c == '\\' && i + 1 < s.Length)
					{
						current.Append(c).Append(s[++i]);
						continue;
					}
					if (c == '"')
						quoted = false;
				}
				else if (c == '"')
					quoted = true;
				else if (c == '[' || c == '{')
					depth++;
				else if (c == ']' || c == '}')
					depth--;
				else if (c == ',' && depth == 0)
				{
					result.Add(Unquote(current.ToString()));
					current.Clear();
					continue;
				}
				current.Append(c);
			}
			result.Add(Unquote(current.ToString()));
			return result;
		}

		static string Unquote(string s)
		{
			s = s.Trim();
			if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
				return s.Substring(1, s.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
			return s;
		}

		/// <summary>Reads "a=1&amp;b=2" as the client writes it (values are not URL-encoded).</summary>
		public static Dictionary<string, string> ParseRequest(string req)
		{
			var result = new Dictionary<string, string>();
			foreach (string pair in req.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq <= 0)
					continue;
				result[pair.Substring(0, eq)] = pair.Substring(eq + 1);
			}
			return result;
		}

		/// <summary>CRC-32 (zip polynomial) as 8 lower-case hex digits.</summary>
		public static string Crc32Hex(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (~crc).ToString("x8");
		}
	}
}
