using System;
using System.ComponentModel;
using System.Security;
using System.Runtime.CompilerServices;
using System.Dynamic;
using System.Linq.Expressions;
using System.Runtime.Serialization.Formatters;

namespace Newtonsoft.Json
{
  /// <summary>
  /// Specifies default value handling options for the <see cref="T:Newtonsoft.Json.JsonSerializer"/>.
  /// </summary>
  [Flags]
  public enum DefaultValueHandling
  {
    /// <summary>
    /// Include members where the member value is the same as the member's default value when serializing objects and arrays.
    /// Also, when deserializing, apply the default value to members that were missing during deserialization.
    /// </summary>
    Include = 0,
    /// <summary>
    /// Ignore members where the member value is the same as the member's default value when serializing objects so that it is not written to JSON.
    /// This option will ignore all default values (e.g. <c>null</c> for objects and nullable; <c>0</c> for integers, decimals and floating point numbers; and <c>false</c> for booleans). The default value ignored can be changed by placing the <see cref="T:System.ComponentModel.DefaultValueAttribute"/> on the property.
    /// </summary>
    Ignore = 1,
    /// <summary>
    /// Members with a default value but no JSON will be set to their default value when deserializing.
    /// </summary>
    Populate = 2,
    /// <summary>
    /// Ignore members where the member value is the same as the member's default value when serializing objects and sets members to their default value when deserializing.
    /// </summary>
    IgnoreAndPopulate = 3,
  }
}
