/*
 * Binds a multi-culture translator to one selected culture, so callers ask by section and key
 * alone. Each call reads the culture at that moment. Setting a different culture raises
 * SelectedCultureChanged with the old and new values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Welneza.Rpc.Localization
{
    /// <summary>
    /// Translates into the selected culture through a multi-culture translator.
    /// </summary>
    public class SingleTranslator : ISingleTranslator
    {
        private readonly IMultiTranslator _translator;
        private CultureInfo _selectedCulture;

        public SingleTranslator(IMultiTranslator translator, CultureInfo selectedCulture = null)
        {
            _translator = translator;
            // Without a culture, the constructing thread's UI culture is read once and kept.
            _selectedCulture = selectedCulture ?? CultureInfo.CurrentUICulture;
        }

        public event EventHandler<SelectedCultureChangedEventArgs> SelectedCultureChanged;

        public CultureInfo SelectedCulture
        {
            get => _selectedCulture;
            set
            {
                var oldCulture = _selectedCulture;
                // Setting an equal culture again raises nothing. Null can be set and is then
                // passed on to the translator.
                if (Equals(oldCulture, value))
                {
                    return;
                }

                _selectedCulture = value;
                SelectedCultureChanged?.Invoke(this, new SelectedCultureChangedEventArgs(oldCulture, value));
            }
        }

        public string Translate(string section, string key) => _translator.Translate(SelectedCulture, section, key);

        /// <summary>
        /// This lists every culture, not only the selected one.
        /// </summary>
        public IList<CultureInfo> GetCultures() => _translator.GetCultures();

        public IList<string> GetSections() => _translator.GetSections(SelectedCulture);

        public IList<string> GetSectionKeys(string section) => _translator.GetSectionKeys(SelectedCulture, section);
    }
}
