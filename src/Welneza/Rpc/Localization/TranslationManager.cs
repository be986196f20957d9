namespace Welneza.Rpc.Localization
{
    /// <summary>
    /// The program's translations, through the translator it sets.
    /// </summary>
    public static class TranslationManager
    {
        public static ISingleTranslator Translator { get; set; }

        /// <summary>
        /// The key as given when there is no translator or no translation; null for a null key.
        /// Without a section the key reads "Section:Key".
        /// </summary>
        public static string Translate(string section, string key)
        {
            return Translate(section, key, key);
        }

        public static string Translate(string section, string key, string defaultText)
        {
            if (key == null)
            {
                return defaultText;
            }

            if (section == null)
            {
                var separator = key.IndexOf(':');
                section = separator < 0 ? string.Empty : key.Substring(0, separator);
                key = key.Substring(separator + 1);
            }

            return Translator?.Translate(section, key) ?? defaultText;
        }
    }
}
