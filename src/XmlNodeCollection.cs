/*
 * Wraps one XmlNode as an INameValueCollection and reads named values from the node's attributes
 * or its child elements. Getters without a default require the attribute and fail if it is absent
 * or malformed. Getters with a default check the attribute first, then the first child element
 * with that name, and return the default only when neither exists. GetChild and GetChilds wrap
 * child nodes in new instances, so a tree is walked one level at a time, starting from the static
 * GetChild that parses an XML string.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

public class XmlNodeCollection : INameValueCollection
{
    /// <summary>
    /// Culture used for decimal, float and double conversions. Its decimal separators are set to
    /// '.' in the static constructor, so "1.5" parses the same on any machine. Integer, long and
    /// DateTime parsing use the current culture instead.
    /// </summary>
    private static readonly CultureInfo CI = new CultureInfo(1049);
    
    public XmlNodeCollection(XmlNode xmlNode)
    {
        node = xmlNode;
    }

    public readonly XmlNode node;

    static XmlNodeCollection()
    {
        CI.NumberFormat.NumberDecimalSeparator = ".";
        CI.NumberFormat.CurrencyDecimalSeparator = ".";
    }

    public string Name
    {
        get { return node.Name; }
    }

    /// <summary>
    /// Parses the whole string and searches the document's direct children, which include the root
    /// element, so name must be the root element's name: GetChild("&lt;cfg a='1'/&gt;", "cfg")
    /// wraps cfg. A null or empty string returns null, and malformed XML makes LoadXml throw.
    /// </summary>
    public static INameValueCollection GetChild(string xml, string name)
    {
        if (string.IsNullOrEmpty(xml) == true)
            return null;

        XmlDocument xdoc = new XmlDocument();
        xdoc.LoadXml(xml);
        return new XmlNodeCollection(xdoc).GetChild(name);
    }

    public bool IsNull(string name)
    {
        return node.Attributes[name] == null;
    }

    /// <summary>
    /// Reads the node's inner text and returns 0 when it is not an integer.
    /// </summary>
    public int GetInt()
    {
        int value;
        return int.TryParse(node.InnerText, out value) ? value : 0;
    }

    /// <summary>
    /// Integer text is read as a count, so "2" is true while "0" and "-1" are false. Other text
    /// goes through Convert.ToBoolean, which accepts true and false in any case and throws on
    /// anything else. A missing attribute also throws.
    /// </summary>
    public bool GetBool(string name)
    {
        string str = node.Attributes[name].Value;

        int value;
        if (int.TryParse(str, out value))
            return value > 0;

        return System.Convert.ToBoolean(str);
    }

    /// <summary>
    /// The attribute wins over a child element: for &lt;item
    /// flag="0"&gt;&lt;flag&gt;1&lt;/flag&gt;&lt;/item&gt; the result is false. A value that is
    /// present but unreadable throws instead of yielding the default.
    /// </summary>
    public bool GetBool(string name, bool defaultValue)
    {
        if (node.Attributes != null)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute != null)
            {
                string str = attribute.Value;

                int value;
                if (int.TryParse(str, out value))
                    return value > 0;

                return System.Convert.ToBoolean(str);
            }
        }

        foreach (XmlNode xmlNode in node.ChildNodes)
        {
            if (xmlNode.Name == name)
            {
                string str = xmlNode.InnerText;

                int value;
                if (int.TryParse(str, out value))
                    return value > 0;

                return System.Convert.ToBoolean(str);
            }
        }

        return defaultValue;
    }

    public int GetInt(string name)
    {
        return System.Convert.ToInt32(node.Attributes[name].Value);
    }

    /// <summary>
    /// Uses the same lookup order as GetBool with a default. int.Parse throws on a non-integer
    /// value, so the default covers only a missing name.
    /// </summary>
    public int GetInt(string name, int defaultValue)
    {
        if (node.Attributes != null)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute != null) return int.Parse(attribute.Value);
        }

        foreach (XmlNode xmlNode in node.ChildNodes)
        {
            if (xmlNode.Name == name) return int.Parse(xmlNode.InnerText);
        }
        return defaultValue;
    }

    public long GetLong(string name)
    {
        return System.Convert.ToInt64(node.Attributes[name].Value);
    }

    public long GetLong(string name, long defaultValue)
    {
        if (node.Attributes != null)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute != null) return long.Parse(attribute.Value);
        }

        foreach (XmlNode xmlNode in node.ChildNodes)
        {
            if (xmlNode.Name == name) return long.Parse(xmlNode.InnerText);
        }
        return defaultValue;
    }

    public decimal GetDecimal(string name)
    {
        return System.Convert.ToDecimal(node.Attributes[name].Value, CI);
    }

    public float GetFloat(string name)
    {
        return System.Convert.ToSingle(node.Attributes[name].Value, CI);
    }

    /// <summary>
    /// Parsed with CI, so the decimal point must be '.'.
    /// </summary>
    public float GetFloat(string name, float defaultValue)
    {
        if (node.Attributes != null)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute != null) return float.Parse(attribute.Value, CI);
        }

        foreach (XmlNode xmlNode in node.ChildNodes)
        {
            if (xmlNode.Name == name) return float.Parse(xmlNode.InnerText, CI);
        }
        return defaultValue;
    }

    public double GetDouble(string name)
    {
        return System.Convert.ToDouble(node.Attributes[name].Value, CI);
    }

    public double GetDouble(string name, double defaultValue)
    {
        if (node.Attributes != null)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute != null) return double.Parse(attribute.Value, CI);
        }

        foreach (XmlNode xmlNode in node.ChildNodes)
        {
            if (xmlNode.Name == name) return double.Parse(xmlNode.InnerText, CI);
        }
        return defaultValue;
    }

    /// <summary>
    /// Unlike the numeric getters, dates are parsed with the current culture rather than CI.
    /// </summary>
    public System.DateTime GetDateTime(string name, System.DateTime defaultValue)
    {
        if (node.Attributes != null)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute != null) return System.DateTime.Parse(attribute.Value);
        }

        foreach (XmlNode xmlNode in node.ChildNodes)
        {
            if (xmlNode.Name == name) return System.DateTime.Parse(xmlNode.InnerText);
        }
        return defaultValue;
    }

    public System.DateTime GetDateTime(string name)
    {
        return System.Convert.ToDateTime(node.Attributes[name].Value);
    }

    public string GetString()
    {
        return node.InnerText;
    }

    public string GetString(string name)
    {
        return node.Attributes[name].Value;
    }

    public string GetString(string name, string defaultValue)
    {
        if (node.Attributes != null)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute != null) return attribute.Value;
        }

        foreach (XmlNode xmlNode in node.ChildNodes)
        {
            if (xmlNode.Name == name) return xmlNode.InnerText;
        }
        return defaultValue;
    }

    /// <summary>
    /// Searches direct children only and returns the first whose name matches exactly, or null; it
    /// does not look any deeper.
    /// </summary>
    public INameValueCollection GetChild(string sClildName)
    {
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.Name == sClildName)
                return new XmlNodeCollection(child);
        }
        return null;
    }

    /// <summary>
    /// Wraps every child node, including text and comment nodes, not only elements.
    /// </summary>
    public List<INameValueCollection> GetChilds()
    {
        List<INameValueCollection> childs = new List<INameValueCollection>();
        foreach (XmlNode child in node.ChildNodes)
            childs.Add(new XmlNodeCollection(child));
        return childs;
    }
}
