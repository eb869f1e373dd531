using System.Security;
using System.Runtime.CompilerServices;
using System.Dynamic;
using System.Linq.Expressions;
using System.Runtime.Serialization.Formatters;

namespace Newtonsoft.Json
{
  /// <summary>
  /// Specifies whether a property is required during deserialization.
  /// </summary>
  public enum Required
  {
    /// <summary>
    /// Properties are only required to be present in JSON during deserialization.
    /// </summary>
    Default,
    /// <summary>
    /// Properties must be present in JSON during deserialization and cannot be null.
    /// </summary>
    AllowNull,
    /// <summary>
    /// Properties must be present in JSON during deserialization.
    /// </summary>
    Always,
  }
}
