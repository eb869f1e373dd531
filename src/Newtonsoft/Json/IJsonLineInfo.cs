using System.Security;
using System.Runtime.CompilerServices;
using System.Dynamic;
using System.Linq.Expressions;
using System.Runtime.Serialization.Formatters;

namespace Newtonsoft.Json
{
  /// <summary>
  /// Provides an interface to enable a class to return line and position information.
  /// </summary>
  public interface IJsonLineInfo
  {
    /// <summary>
    /// Indicates that the current state has line information.
    /// </summary>
    /// <returns>
    /// 	<c>true</c> if the current state has line information.; otherwise, <c>false</c>.
    /// </returns>
    bool HasLineInfo();
    /// <summary>
    /// Gets the line number.
    /// </summary>
    /// <value>
    /// The line number or 0 for no line number.
    /// </value>
    int LineNumber { get; }
    /// <summary>
    /// Gets the line position.
    /// </summary>
    /// <value>
    /// The line position or 0 for not line position.
    /// </value>
    int LinePosition { get; }
  }
}
