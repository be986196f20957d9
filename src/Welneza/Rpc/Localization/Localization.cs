/*
 * Declares attributes that attach localization metadata to enums and their fields, and a
 * file-based translation source. Enums carry a section and prefix; fields carry a key, section,
 * default text and a show flag. FileTranslationLoader scans its configured folders for files
 * matching a search pattern and yields one document per file, each of which opens a fresh read
 * stream on request. SectionAndKey and TranslationSection are value types that pair translated
 * strings with their section, key and culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Localization
{
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
    public sealed class EnumLocalizationAttribute : Attribute
    {
        public string Section { get; set; }

        public string Prefix { get; set; }

        public EnumLocalizationAttribute()
        {
        }

        public EnumLocalizationAttribute(string section)
        {
            Section = section;
        }

        public EnumLocalizationAttribute(string section, string prefix)
        {
            Section = section;
            Prefix = prefix;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class FieldLocalizationAttribute : Attribute
    {
        public string Key { get; set; }

        public string Section { get; set; }

        public string DefaultText { get; set; }

        public bool Show { get; set; }

        public FieldLocalizationAttribute()
        {
            // Show defaults to true in every constructor except the three-argument one, where the
            // caller sets it.
            Show = true;
        }

        public FieldLocalizationAttribute(string key)
        {
            Key = key;
            Show = true;
        }

        public FieldLocalizationAttribute(string key, string section)
        {
            Key = key;
            Section = section;
            Show = true;
        }

        /// <summary>
        /// Parameter order here is section then key, the reverse of the two-string constructor
        /// above.
        /// </summary>
        public FieldLocalizationAttribute(string section, string key, bool show)
        {
            Section = section;
            Key = key;
            Show = show;
        }
    }

    public class FileTranslationLoader : ITranslationLoader
    {
        private readonly IList<string> _translationFolders;
        private readonly string _searchPattern;
        private readonly SearchOption _searchOption;

        public FileTranslationLoader(string translationFolder, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly) : this(new[] { translationFolder }, searchPattern, searchOption)
        {
        }

        public FileTranslationLoader(IEnumerable<string> translationFolders, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            // Copies the folders into a list at construction, so later changes to the caller's
            // sequence are not seen; a null sequence throws from the List constructor.
            _translationFolders = new List<string>(translationFolders);
            _searchPattern = searchPattern;
            _searchOption = searchOption;
        }

        /// <summary>
        /// Runs as a lazy iterator: folders are scanned only when the result is enumerated, and
        /// each new enumeration scans the disk again.
        /// </summary>
        public IEnumerable<ITranslationDocument> GetTranslationDocuments()
        {
            foreach (var currentTranslationFolder in _translationFolders)
            {
                // Null entries and folders that do not exist are skipped silently rather than
                // failing the whole scan.
                if (currentTranslationFolder == null) continue;

                var di = new DirectoryInfo(currentTranslationFolder);
                if (!di.Exists) continue;

                var fileInfos = di.GetFiles(_searchPattern, _searchOption);
                foreach (var fileInfo in fileInfos)
                    yield return new TranslationDocument(fileInfo.FullName);
            }
        }

        /// <summary>
        /// Both accessors discard the handler, so subscribers are never stored and this loader
        /// never raises the event.
        /// </summary>
        event EventHandler<NewTranslationDocumentLoadedEventArgs> ITranslationLoader.NewTranslationDocumentLoaded
        {
            add
            {
            }

            remove
            {
            }
        }

        private readonly struct TranslationDocument : ITranslationDocument
        {
            private readonly string _fileName;

            public TranslationDocument(string fileName)
            {
                _fileName = fileName;
            }

            /// <summary>
            /// Strips the directory, so a document at /data/lang/de.json reports its name as
            /// de.json.
            /// </summary>
            public string Name => Path.GetFileName(_fileName);

            public Stream GetStream()
            {
                // Each call opens a new read-only stream on the file, and the caller must dispose
                // it.
                return File.OpenRead(_fileName);
            }
        }
    }

    public struct SectionAndKey : ISectionAndKey
    {
        public string Section { get; }
        public string Key { get; }

        public SectionAndKey(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public override string ToString()
        {
            // Section "Errors" with key "NotFound" gives "Errors:NotFound"; a null section gives
            // ":NotFound" because concatenation treats null as empty.
            return Section + ":" + Key;
        }
    }

    public struct TranslationSection : ITranslationSection
    {
        public CultureInfo Culture { get; }
        public IEnumerable<KeyValuePair<SectionAndKey, string>> Translations { get; }

        public TranslationSection(CultureInfo culture, IEnumerable<KeyValuePair<SectionAndKey, string>> translations)
        {
            Culture = culture;
            // Keeps the sequence reference as given without copying it, so any lazy source is
            // evaluated only when a consumer enumerates it.
            Translations = translations;
        }
    }

    public class NewTranslationDocumentLoadedEventArgs : EventArgs
    {
        public ITranslationDocument TranslationDocument { get; }

        public NewTranslationDocumentLoadedEventArgs(ITranslationDocument translationDocument)
        {
            TranslationDocument = translationDocument;
        }
    }
}
