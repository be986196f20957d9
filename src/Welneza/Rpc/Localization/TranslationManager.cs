namespace Welneza.Rpc.Localization
{
    /// <summary>
    /// The program's translations, through the translator it sets.
    /// </summary>
    public static class TranslationManager
    {
        public static ISingleTranslator Translator { get; set; }

        /// <summary>
        /// Null when there is no translation. Without a section the key reads "Section:Key".
        /// </summary>
        public static string Translate(string section, string key)
        {
            if (key == null)
            {
                return null;
            }

            if (section == null)
            {
                var separator = key.IndexOf(':');
                section = separator < 0 ? string.Empty : key.Substring(0, separator);
                key = key.Substring(separator + 1);
            }

            return Translator?.Translate(section, key);
        }

        public static string Translate(string section, string key, string defaultText)
        {
            return Translate(section, key) ?? defaultText;
        }
    }
}
