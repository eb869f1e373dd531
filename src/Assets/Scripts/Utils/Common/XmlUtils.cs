/*
 * Static helpers that read typed values from XML attributes and convert between delimited strings
 * and lists of ints, floats or strings, or int-to-int dictionaries. The attribute readers return
 * an empty list or the caller's default when the node, the attribute or the parse fails. The list
 * parsers all split on the shared separators in caSplitChars. The ConvertToString writers produce
 * text the matching readers accept: int lists joined by commas parse back through ConvertToList,
 * and dictionaries written as key:value pairs joined by semicolons parse back through
 * ConvertToDictionary with its default separator.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Assets.Scripts.Utils.Common
{
    class XmlUtils
    {
        /// <summary>
        /// Separators used by every list parser here: space, comma and semicolon, so "1,2 3;4"
        /// yields four entries. Adjacent separators produce empty entries, and each parser treats
        /// those differently.
        /// </summary>
        static readonly char[] caSplitChars = new char[]{' ', ',', ';'};
        public static char comma_char = ',';
        /// <summary>
        /// Default key/value separator for the one-argument ConvertToDictionary. Changing it at
        /// runtime changes how that overload parses, while ConvertToString(Dictionary) always
        /// writes ':'.
        /// </summary>
        public static char colon_char = ':';

        public static List<string> ConvertToListStr(XmlNode node, string name)
        {
            if (node == null)
            {
                return new List<string>();
            }

            if (node.Attributes[name] == null)
            {
                return new List<string>();
            }

            string sAttmpt = node.Attributes[name].Value;

            if (string.IsNullOrEmpty(sAttmpt))
            {
                return new List<string>();
            }

            string[] sEntreis = sAttmpt.Split(caSplitChars);
            List<string> strings = new List<string>(sEntreis.Length);
            for (int i = 0; i < sEntreis.Length; ++i)
            {
                // Empty entries from adjacent separators are dropped, so "a, b" gives [a, b]
                // rather than [a, "", b].
                if (string.IsNullOrEmpty(sEntreis[i]) == false)
                {
                    strings.Add(sEntreis[i]);
                }
            }

            return strings;
        }

        /// <summary>
        /// Reads an attribute as integers. Entries that fail int.TryParse, including empty ones,
        /// are skipped silently, so "1, x;3" yields [1, 3].
        /// </summary>
        public static List<int> getList(XmlNode node, string name)
        {
            if (node == null)
            {
                return new List<int>();
            }

            if (node.Attributes[name] == null)
            {
                return new List<int>();
            }

            string sAttmpt = node.Attributes[name].Value;
            
            if (string.IsNullOrEmpty(sAttmpt))
            {
                return new List<int>();
            }

            int value;
            string[] sEntreis = sAttmpt.Split(caSplitChars);
            List<int> ids = new List<int>(sEntreis.Length);
            for (int i = 0; i < sEntreis.Length; ++i)
            {
                if (int.TryParse(sEntreis[i], out value))
                {
                    ids.Add(value);
                }
            }

            return ids;
        }

        public static Dictionary<int, int> ConvertToDictionary(string table)
        {
            return ConvertToDictionary(table, colon_char);
        }

        /// <summary>
        /// Parses "key:value;key:value" text. Newlines, carriage returns and spaces are removed
        /// first, so "1:5;\n 2:7;" becomes "1:5;2:7;". Entries with fewer than two parts, such as
        /// the empty one after a trailing semicolon, are skipped, and any part after the second is
        /// ignored, so "1:2:3" maps 1 to 2. A non-integer key or value makes int.Parse throw, and a
        /// repeated key makes Dictionary.Add throw.
        /// </summary>
        public static Dictionary<int, int> ConvertToDictionary(string table, char splitchar)
        {
            Dictionary<int, int>  dictionary = new Dictionary<int, int>();

            table = table.Replace("\n", string.Empty).Replace("\r", string.Empty).Replace(" ", string.Empty);

            string[] splittedByElement = table.Split(';');

            for(int i = 0; i < splittedByElement.Length; i++)
            {
                string[] splittedByKeyValue = splittedByElement[i].Split(splitchar);
                if (splittedByKeyValue.Length < 2) continue;
                int key = int.Parse(splittedByKeyValue[0]);
                int value = int.Parse(splittedByKeyValue[1]);

                dictionary.Add(key, value);
            }

            return dictionary;
        }

        /// <summary>
        /// Writes pairs as "k:v" joined by ';' in the dictionary's enumeration order, with no
        /// trailing separator. An empty dictionary gives an empty string, and the first flag keeps
        /// the separator off the first pair.
        /// </summary>
        public static string ConvertToString(Dictionary<int, int> dic)
        {
            string str = string.Empty;
            bool first = true;
            foreach (var pair in dic)
            {
                if (!first) str += ";";
                first = false;
                str +=  pair.Key + ":" + pair.Value;
            }
           
            return str;
        }

        public static List<int> ConvertToList(string values)
        {
            if (string.IsNullOrEmpty(values))
            {
                return new List<int>();
            }

            int value;
            string[] sEntreis = values.Split(caSplitChars);
            List<int> ids = new List<int>(sEntreis.Length);
            for (int i = 0; i < sEntreis.Length; ++i)
            {                
                if (int.TryParse(sEntreis[i], out value))
                {
                    ids.Add(value);
                }
            }

            return ids;
        }

        /// <summary>
        /// Unlike ConvertToListStr, empty entries are kept: "a, b" splits into ["a", "", "b"]
        /// because the comma and the space are both separators.
        /// </summary>
        public static List<string> ConvertToStringList(string values)
        {
            if (string.IsNullOrEmpty(values))
            {
                return new List<string>();
            }

            string[] sEntreis = values.Split(caSplitChars);
            List<string> ids = new List<string>(sEntreis.Length);
            for (int i = 0; i < sEntreis.Length; ++i)
            {
                ids.Add(sEntreis[i]);
            }

            return ids;
        }

        /// <summary>
        /// Float parsing uses the current culture's number format, and entries that fail to parse
        /// are skipped.
        /// </summary>
        public static List<float> ConvertToFloatList(string values)
        {
            if (string.IsNullOrEmpty(values))
            {
                return new List<float>();
            }

            float value;
            string[] sEntreis = values.Split(caSplitChars);
            List<float> lst = new List<float>(sEntreis.Length);
            for (int i = 0; i < sEntreis.Length; ++i)
            {
                if (float.TryParse(sEntreis[i], out value))
                {
                    lst.Add(value);
                }
            }

            return lst;
        }

        /// <summary>
        /// Joins with ',' only, so ConvertToStringList can split the result again as long as no
        /// element contains a separator character.
        /// </summary>
        public static string ConvertToString(IList<string> v)
        {
            if (v == null || v.Count == 0)
            {
                return string.Empty;
            }

            string res = v[0];

            for (int i = 1; i < v.Count; ++i)
            {
                res += ',' + v[i];
            }

            return res;
        }

        public static string ConvertToString(IList<int> v)
        {
            if (v == null || v.Count == 0)
            {
                return string.Empty;
            }

            string res = v[0].ToString();
            for (int i = 1; i < v.Count; ++i)
            {
                res += ',' + v[i].ToString();
            }

            return res;
        }

        /// <summary>
        /// Returns defaultValue when the node or attribute is missing or the text is not an
        /// integer, so a bad value never throws here.
        /// </summary>
        public static int getInt(XmlNode node, string name, int defaultValue)
        {
            if (node == null) return defaultValue;

            if (node.Attributes[name] == null)
                return defaultValue;

            int value;
            if (!Int32.TryParse(node.Attributes[name].Value, out value))
                return defaultValue;

            return value;
        }

        public static float getFloat(XmlNode node, string name, float defaultValue)
        {
            if (node == null) return defaultValue;

            if (node.Attributes[name] == null)
                return defaultValue;

            float value;
            if (!Single.TryParse(node.Attributes[name].Value, out value))
                return defaultValue;

            return value;
        }

        internal static string getString(XmlNode node, string name, string defaultValue)
        {
            if (node == null) return defaultValue;

            if (node.Attributes[name] == null)
                return defaultValue;

            return node.Attributes[name].Value;
        }

        /// <summary>
        /// Only a value equal to "true", ignoring case, counts as true. Any other text, including
        /// "1", gives false; the default applies only when the node or attribute is missing.
        /// </summary>
        internal static bool GetBoolean(XmlNode node, string name, bool defaultValue)
        {
            if (node == null) return defaultValue;

            if (node.Attributes[name] == null)
                return defaultValue;

            return node.Attributes[name].Value.ToLower() == "true";
        }

        /// <summary>
        /// Reads the X, Y and Z attributes, each defaulting to 0, so a null node gives a zero
        /// vector.
        /// </summary>
        internal static UnityEngine.Vector3 getVector3(XmlNode node)
        {
            float x = XmlUtils.getFloat(node, "X", 0);
            float y = XmlUtils.getFloat(node, "Y", 0);
            float z = XmlUtils.getFloat(node, "Z", 0);

            return new UnityEngine.Vector3(x, y, z);
        }
    }
}
