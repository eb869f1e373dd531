/*
 * Delegate taking a T target and params object arguments, returning TResult.
 */
namespace Newtonsoft.Json.Utilities
{
  internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
