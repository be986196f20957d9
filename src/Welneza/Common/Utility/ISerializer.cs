/*
 * Contract to write a reference-type object to a stream and read one back.
 */
using System.IO;

namespace Welneza.Common.Utility
{
  public interface ISerializer
  {
    void Serialize<T>(T item, Stream stream) where T : class;

    T Deserialize<T>(Stream stream) where T : class;
  }
}
