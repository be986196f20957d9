/*
 * Turns a document name and stream into one ITranslationSection.
 */
using System.IO;

namespace Welneza.Rpc.Localization
{
    public interface ITranslationParser
    {
        ITranslationSection Parse(string name, Stream stream);
    }
}
