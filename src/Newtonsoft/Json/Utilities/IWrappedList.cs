/*
 * IList that also exposes the list it wraps, typed as object.
 */
using System.Collections;
using System.Linq.Expressions;

namespace Newtonsoft.Json.Utilities
{
  internal interface IWrappedList : IList
  {
    object UnderlyingList { get; }
  }
}
