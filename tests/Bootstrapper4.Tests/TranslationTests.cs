/*
 * Builds a translator over two translation files written to a scratch folder and installs it as
 * the program-wide TranslationManager.Translator, then checks how texts are looked up. The English
 * file holds every key the validation tests need. The German file holds only Generic:New, so
 * lookups that miss in German fall back to English.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Welneza.Rpc.Localization;
using Xunit;

namespace Bootstrapper4.Tests
{
    public class TranslationTests
    {
        /// <summary>
        /// Sets the program's translator to one over translation files written here.
        /// </summary>
        public static SingleTranslator UseTranslations(string culture = "en")
        {
            var folder = TestFiles.NewFolder();
            File.WriteAllText(Path.Combine(folder, "Texts.en.xml"), @"<translations culture='en'>
  <section name='Generic'><text key='New'>New</text><text key='Duplicate'>copy</text></section>
  <section name='Validation'><text key='Required'>is required</text><text key='MaxLength'>has more than {0} characters</text></section>
  <section name='Customer'><text key='Name'>Name</text><text key='Code'>Code</text><text key='Address'>Address</text><text key='Addresses'>Addresses</text></section>
  <section name='Address'><text key='City'>City</text><text key='Country'>Country</text></section>
  <section name='Country'><text key='Code'>Country code</text></section>
  <section name='Product'><text key='Product'>Product</text></section>
</translations>");
            File.WriteAllText(Path.Combine(folder, "Texts.de.xml"), @"<translations culture='de'>
  <section name='Generic'><text key='New'>Neu</text></section>
</translations>");
            // SingleTranslator fixes one culture on top of the MultiTranslator, which loads every
            // *.xml file in the folder through the XML parser.
            var translator = new SingleTranslator(
                new MultiTranslator(new[] { new FileTranslationLoader(folder, "*.xml") }, new[] { new XmlTranslationParser() }),
                new CultureInfo(culture));
            TranslationManager.Translator = translator;
            return translator;
        }

        [Fact]
        public void TextsComeFromTheCultureItsParentOrTheFallback()
        {
            // de-AT has no file of its own, so Generic:New resolves through its parent de to
            // "Neu". Duplicate is missing from de, so it comes from en.
            var translator = UseTranslations("de-AT");
            CultureInfo changedTo = null;
            translator.SelectedCultureChanged += (s, e) => changedTo = e.NewCulture;

            Assert.Equal("Neu", TranslationManager.Translate("Generic", "New"));
            // Section and key match regardless of case.
            Assert.Equal("copy", TranslationManager.Translate("generic", "DUPLICATE"));
            // With a null section, the key can carry the section as "Section:Key".
            Assert.Equal("Neu", TranslationManager.Translate(null, "Generic:New"));
            // An unknown key returns the key itself unless a fallback text is passed.
            Assert.Equal("Missing", TranslationManager.Translate("Generic", "Missing"));
            Assert.Equal("fallback", TranslationManager.Translate("Generic", "Missing", "fallback"));
            Assert.Equal("fallback", TranslationManager.Translate(string.Empty, null, "fallback"));

            translator.SelectedCulture = new CultureInfo("fr");
            Assert.Equal("fr", changedTo.Name);
            Assert.Equal("New", TranslationManager.Translate("Generic", "New"));
            Assert.Equal(new[] { "de", "en" }, translator.GetCultures().Select(c => c.Name).OrderBy(n => n));
        }
    }
}
