/*
 * Parameterless delegate that returns an untyped object.
 */
namespace Newtonsoft.Json.Utilities
{
  public delegate object D1();
}
