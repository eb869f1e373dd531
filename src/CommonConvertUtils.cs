/*
 * Parses separator-delimited strings into int dictionaries, lists and arrays, and joins int lists
 * back with commas. It also reads typed Hashtable values with fallbacks, converts between Unix
 * epoch seconds and DateTime, and converts between text and uppercase UTF-8 hex. No state is kept
 * beyond the fixed separators, date format and epoch.
 */
using System;
using System.Collections.Generic;
using System.Text;

public static class CommonConvertUtils
{
    /// <summary>
    /// Any mix of spaces, commas or semicolons separates values for the list, array and string-list
    /// parsers, and the empty tokens between adjacent separators are dropped.
    /// </summary>
    private static readonly char[] caSplitChars = { ' ', ',', ';' };
    public static char comma_char = ',';
    public static char colon_char = ':';
    /// <summary>
    /// Day comes before month in this format, and getDateTime accepts only text that matches it
    /// exactly.
    /// </summary>
    private static string DateTimeFormatInfo = "yyyy-dd-MM HH:mm:ss";

    private static DateTime jan1970 = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

    public static Dictionary<int, int> ConvertToDictionary(string table)
    {
        return CommonConvertUtils.ConvertToDictionary(table, colon_char);
    }

    /// <summary>
    /// Strips newlines and spaces, splits entries on ';' and each entry on splitchar, so "1:10;
    /// 2:20;" gives {1:10, 2:20}. Entries with fewer than two parts, such as the empty tail after
    /// the last ';', are skipped.
    /// </summary>
    public static Dictionary<int, int> ConvertToDictionary(string table, char splitchar)
    {
        Dictionary<int, int> res = new Dictionary<int, int>();
        // deleting extra symbols
        table = table.Replace("\n", string.Empty).Replace("\r", string.Empty).Replace(" ", string.Empty);
        string[] lines = table.Split(new char[] { ';' });
        foreach (string line in lines)
        {
            string[] pair = line.Split(new char[] { splitchar });
            if (pair.Length < 2)
                continue;
            // int.Parse throws on a non-numeric part and Add throws on a repeated key, so one bad
            // entry fails the whole table.
            int first = int.Parse(pair[0]);
            int second = int.Parse(pair[1]);
            res.Add(first, second);
        }
        return res;
    }

    public static List<int> ConvertToList(string values)
    {
        if (string.IsNullOrEmpty(values))
            return new List<int>();

        int v;
        string[] szVal = values.Split(caSplitChars);
        List<int> umRes = new List<int>(szVal.Length);
        // Tokens that fail TryParse are skipped, so "1, 2;x" splits into "1", "", "2", "x" and
        // yields [1, 2].
        for (int i = 0; i < szVal.Length; i++)
        {
            if (int.TryParse(szVal[i], out v))
                umRes.Add(v);
        }

        return umRes;
    }

    public static int[] ConvertToArray(string values)
    {
        if (string.IsNullOrEmpty(values))
            return new int[0];

        int v;
        string[] szVal = values.Split(caSplitChars);
        int[] umRes = new int[szVal.Length];
        int n = 0;
        for (int i = 0; i < szVal.Length; i++)
        {
            if (int.TryParse(szVal[i], out v))
                umRes[n++] = v;
        }
        // The array is sized for every token while n counts only the parsed ones, and Resize trims
        // the unused tail.
        Array.Resize(ref umRes, n);

        return umRes;
    }

    public static List<string> ConvertToListStr(string values)
    {
        if (string.IsNullOrEmpty(values))
            return new List<string>();

        string[] szVal = values.Split(caSplitChars);
        List<string> umRes = new List<string>(szVal.Length);
        for (int i = 0; i < szVal.Length; i++)
        {
            // Non-empty tokens are kept unchanged, with no number check.
            if (!string.IsNullOrEmpty(szVal[i]))
                umRes.Add(szVal[i]);
        }

        return umRes;
    }
    public static string ConvertToString(List<int> v)
    {
        // Joins with ',' and no spaces, which is the format ConvertToList reads back; null and
        // empty input both give "".
        if (v == null || v.Count == 0)
            return string.Empty;
        string res = v[0].ToString();
        for (int i= 1; i < v.Count;i++)
        {
            res += ',' + v[i].ToString();
        }
        return res;
    }
    public static string ConvertToString(int[] v)
    {
        if (v == null || v.Length == 0)
            return string.Empty;
        string res = v[0].ToString();
        for (int i = 1; i < v.Length; i++)
        {
            res += ',' + v[i].ToString();
        }
        return res;
    }

    /// <summary>
    /// Returns def for null, empty or non-integer text.
    /// </summary>
    public static int getInt(string x, int def)
    {
        if (string.IsNullOrEmpty(x))
        {
            return def;
        }

        int res;
        if (!int.TryParse(x, out res))
        {
            res = def;
        }

        return res;
    }

    /// <summary>
    /// Each Hashtable getter returns def when the key is absent, and otherwise works from the
    /// value's ToString text.
    /// </summary>
    public static string getString(System.Collections.Hashtable ht, string key, string def)
    {
        if (!ht.ContainsKey(key))
        {
            return def;
        }

        return ht[key].ToString().Trim();
    }
    public static bool getBool(System.Collections.Hashtable ht, string key, bool def)
    {
        if (!ht.ContainsKey(key))
        {
            return def;
        }

        // A boxed bool is returned directly. Any other value counts as true only when its trimmed
        // text is exactly "true", so "True" gives false.
        if (ht[key] is bool)
            return (bool)ht[key];

        return ht[key].ToString().Trim() == "true";
    }

    public static DateTime getDateTime(System.Collections.Hashtable ht, string key, DateTime def)
    {
        if (!ht.ContainsKey(key))
        {
            return def;
        }

        string val = ht[key].ToString();
        DateTime res;
        // A null provider means the current culture is used, and text that does not match the
        // format returns def.
        if (!DateTime.TryParseExact(val, DateTimeFormatInfo, null, System.Globalization.DateTimeStyles.None, out res))
        {
            res = def;
        }

        return res;
    }

    public static int getInt(System.Collections.Hashtable ht, string key, int def)
    {
        if (!ht.ContainsKey(key))
        {
            return def;
        }

        string val = ht[key].ToString();
        int res;
        if (!int.TryParse(val, out res))
        {
            res = def;
        }

        return res;
    }

    public static long getLong(System.Collections.Hashtable ht, string key, long def)
    {
        if (!ht.ContainsKey(key))
        {
            return def;
        }

        string val = ht[key].ToString();
        long res;
        if (!long.TryParse(val, out res))
        {
            res = def;
        }

        return res;
    }

    public static long GetEpochTimeSec()
    {
        return (long)Math.Truncate(DateTime.UtcNow.Subtract(jan1970).TotalSeconds);
    }

    public static long GetEpochTimeSec(DateTime dt)
    {
        return (long)Math.Truncate(dt.Subtract(jan1970).TotalSeconds);
    }

    public static DateTime GetEpochDate(long seconds)
    {
        // The result is a UTC DateTime because it is built from the UTC epoch.
        return jan1970.AddSeconds((double)seconds);
    }

    public static string ToHexString(string str)
    {
        StringBuilder sb = new StringBuilder();

        byte[] bytes = Encoding.UTF8.GetBytes(str);
        foreach (byte b in bytes)
        {
            // Each UTF-8 byte becomes two uppercase hex digits, so "A" gives "41".
            sb.Append(b.ToString("X2"));
        }

        return sb.ToString();
    }

    public static string FromHexString(string hexString)
    {
        // Hex digits are read in pairs, so an odd trailing digit is ignored, and a non-hex pair
        // throws from Convert.ToByte.
        var bytes = new byte[hexString.Length / 2];
        for (var i = 0; i < bytes.Length; i++)
        {
            bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
        }

        return Encoding.UTF8.GetString(bytes);
    }
}
