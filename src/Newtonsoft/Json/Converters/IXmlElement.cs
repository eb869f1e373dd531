/*
 * Extends IXmlNode with attribute-node setting and prefix lookup by namespace URI.
 */
using System.Xml.Schema;
using Newtonsoft.Json.Utilities;

namespace Newtonsoft.Json.Converters
{
  internal interface IXmlElement : IXmlNode
  {
    void SetAttributeNode(IXmlNode attribute);
    string GetPrefixOfNamespace(string namespaceURI);
  }
}
