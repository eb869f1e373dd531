/*
 * Enumerable of JToken-derived items whose object-key indexer yields another IJEnumerable of
 * JToken, so lookups can be chained.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Utilities;
using Newtonsoft.Json.Converters;

namespace Newtonsoft.Json.Linq
{
  public interface IJEnumerable<T> : IEnumerable<T>, IEnumerable where T : JToken
  {
    IJEnumerable<JToken> this[object key] { get; }
  }
}
