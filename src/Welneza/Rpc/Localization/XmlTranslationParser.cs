/*
 * Turns one culture's translation XML into a TranslationSection. Each text element under a section
 * becomes a pair keyed by the section's name and the text's key. The root's culture attribute
 * picks the culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Welneza.Rpc.Localization
{
    /// <summary>
    /// Reads a translation file of one culture:
    /// &lt;translations culture="de"&gt;&lt;section name="Generic"&gt;&lt;text key="New"&gt;Neu&lt;/text&gt;&lt;/section&gt;&lt;/translations&gt;.
    /// Other documents give null.
    /// </summary>
    public class XmlTranslationParser : ITranslationParser
    {
        public ITranslationSection Parse(string name, Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            if (root?.Name.LocalName != "translations")
            {
                return null;
            }

            var translations = root.Elements("section")
                .SelectMany(section => section.Elements("text").Select(text => new KeyValuePair<SectionAndKey, string>(
                    new SectionAndKey((string)section.Attribute("name"), (string)text.Attribute("key")), text.Value)))
                .ToList();
            // A missing culture attribute gives the empty string, which CultureInfo takes as the
            // invariant culture.
            return new TranslationSection(new CultureInfo((string)root.Attribute("culture") ?? string.Empty), translations);
        }
    }
}
