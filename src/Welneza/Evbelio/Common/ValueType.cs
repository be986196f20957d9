/*
 * Byte tag for a value's kind; inside this namespace it takes precedence over System.ValueType.
 */
namespace Welneza.Evbelio.Common
{
  public enum ValueType : byte
  {
    String,
    Int,
    Float,
    Bool,
  }
}
