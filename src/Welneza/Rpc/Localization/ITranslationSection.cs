/*
 * The result of parsing: one culture plus its translations, given as pairs of SectionAndKey and
 * text.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Welneza.Rpc.Localization
{
    public interface ITranslationSection
    {
        CultureInfo Culture { get; }

        IEnumerable<KeyValuePair<SectionAndKey, string>> Translations { get; }
    }
}
