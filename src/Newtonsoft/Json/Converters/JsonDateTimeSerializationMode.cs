using System;
using System.Xml.Schema;
using Newtonsoft.Json.Utilities;

namespace Newtonsoft.Json.Converters
{
  /// <summary>
  /// Specifies how the <see cref="T:Newtonsoft.Json.Converters.JavaScriptDateTimeConverter"/> treats <see cref="T:System.Kind"/> when writing JSON text.
  /// </summary>
  public enum JsonDateTimeSerializationMode
  {
    /// <summary>
    /// Treat as local time. If the <see cref="T:System.DateTime"/> object represents a UTC time, it is converted to the local time.
    /// </summary>
    Local,
    /// <summary>
    /// Treat as a UTC. If the <see cref="T:System.DateTime"/> object represents a local time, it is converted to a UTC.
    /// </summary>
    Utc,
    /// <summary>
    /// Treat as a local time if a <see cref="T:System.DateTime"/> is being converted to a string.
    /// If a string is being converted to <see cref="T:System.DateTime"/>, convert to a local time if a time zone is specified.
    /// </summary>
    Unspecified,
    /// <summary>
    /// Time zone information should be preserved when converting.
    /// </summary>
    RoundtripKind
  }
}
