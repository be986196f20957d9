/*
 * Declares internal two-valued tags: Left or Right, and Just or Nothing.
 */
namespace CSharpx
{
  internal enum EitherType
  {
    Left,
    Right
  }

  internal enum MaybeType
  {
    Just,
    Nothing
  }
}
