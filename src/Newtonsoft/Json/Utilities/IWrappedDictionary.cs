/*
 * IDictionary that also exposes the dictionary it wraps, typed as object.
 */
using System.Collections;

namespace Newtonsoft.Json.Utilities
{
  internal interface IWrappedDictionary : IDictionary
  {
    object UnderlyingDictionary { get; }
  }
}
