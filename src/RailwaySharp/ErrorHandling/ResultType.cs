/*
 * Internal tag that marks a result as Ok or Bad.
 */
namespace RailwaySharp.ErrorHandling
{
  internal enum ResultType
  {
    Ok,
    Bad
  }
}
