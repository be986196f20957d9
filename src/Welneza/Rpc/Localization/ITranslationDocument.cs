/*
 * A named document whose GetStream returns a Stream, the pair that ITranslationParser.Parse takes.
 */
using System.IO;

namespace Welneza.Rpc.Localization
{
    public interface ITranslationDocument
    {
        string Name { get; }
        Stream GetStream();
    }
}
