/*
 * Looks up text by culture, section and key, with the culture passed on each call. It also lists
 * the cultures, sections and keys it holds, and raises Updated with plain EventArgs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Welneza.Rpc.Localization
{
    public interface IMultiTranslator
    {
        string Translate(CultureInfo culture, string section, string key);

        IList<CultureInfo> GetCultures();
        IList<string> GetSections(CultureInfo culture);
        IList<string> GetSectionKeys(CultureInfo culture, string section);

        event EventHandler<EventArgs> Updated;
    }
}
