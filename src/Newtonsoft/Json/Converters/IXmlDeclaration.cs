/*
 * Extends IXmlNode with a read-only Version and settable Encoding and Standalone values.
 */
using System;
using System.Xml.Schema;
using System.Text;
using Newtonsoft.Json.Utilities;

namespace Newtonsoft.Json.Converters
{
  internal interface IXmlDeclaration : IXmlNode
  {
    string Version { get; }
    string Encoding { get; set; }
    string Standalone { get; set; }
  }
}
