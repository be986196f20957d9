/*
 * Offers the same lookups as IMultiTranslator, except that Translate, GetSections and
 * GetSectionKeys take no culture argument. Instead the translator holds a settable SelectedCulture
 * and exposes a SelectedCultureChanged event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Welneza.Rpc.Localization
{
    public interface ISingleTranslator
    {
        CultureInfo SelectedCulture { get; set; }

        string Translate(string section, string key);
        event EventHandler<SelectedCultureChangedEventArgs> SelectedCultureChanged;

        IList<CultureInfo> GetCultures();
        IList<string> GetSections();
        IList<string> GetSectionKeys(string section);
    }
}
