/*
 * Merges translation strings from several loaders into per-culture tables and answers lookups by
 * walking a culture's parent chain, ending at a fallback culture. The constructor loads every
 * document once, then listens for single new documents and for full reloads from dynamic loaders.
 * Each document is handled by the first parser that yields a result. Within a culture the first
 * value stored for a section and key wins, so load order sets precedence. Section and key names
 * are matched after invariant upper-casing, and all table access shares one lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;

namespace Welneza.Rpc.Localization
{
	public class MultiTranslator : IMultiTranslator
	{
		/// <summary>
		/// When false, the lookups search only the requested culture itself and then the fallback
		/// culture.
		/// </summary>
		public bool FallbackToParentCulture { get; set; } = true;
		public CultureInfo FallbackCulture { get; }



		private readonly IDictionary<CultureInfo, CultureStrings> _cultureDictionary = new Dictionary<CultureInfo, CultureStrings>();
		private readonly IEnumerable<ITranslationLoader> _loaders;
		private readonly IList<ITranslationParser> _parsers;
		private readonly object _sync = new object();

		public MultiTranslator(IEnumerable<ITranslationLoader> loaders, IEnumerable<ITranslationParser> parsers, CultureInfo fallbackCulture = null)
		{
			// Without an argument the fallback is the neutral English culture.
			FallbackCulture = fallbackCulture ?? new CultureInfo("en");
			_parsers = parsers.ToList();
			_loaders = loaders.ToList();
			// The handlers are attached only after this first load, so any event raised during it
			// is not handled here.
			ReloadTranslations();
			foreach (ITranslationLoader translationLoader in _loaders)
			{
				translationLoader.NewTranslationDocumentLoaded += (s, e) => AddCultureTranslation(e.TranslationDocument);
				if (translationLoader is IDynamicTranslationLoader loader)
					loader.Updated += (s, e) => ReloadTranslations();
			}
		}

		protected void ReloadTranslations()
		{
			lock (_sync)
			{
				// Clearing and refilling under one lock means a lookup sees either the old tables
				// or the complete new ones. AddCultureTranslation takes the same lock again, which
				// Monitor allows on the same thread. Documents are added in loader order and,
				// within a loader, by upper-cased name, because earlier documents win on duplicate
				// keys.
				_cultureDictionary.Clear();
				foreach (ITranslationLoader loader in _loaders)
					foreach (ITranslationDocument fn in loader.GetTranslationDocuments().OrderBy(fn => fn.Name.ToUpperInvariant()))
						AddCultureTranslation(fn);
			}

			// Raised after the lock is released, so handlers run without holding it.
			Updated?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler<EventArgs> Updated;

		public string Translate(CultureInfo culture, string section, string key)
		{
			if (section == null)
				throw new ArgumentNullException(nameof(section));
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			lock (_sync)
			{
				return RunForAllMatchingCultures(culture, cultureStrings => cultureStrings.GetTranslation(section, key));
			}
		}

		public IList<CultureInfo> GetCultures()
		{
			lock (_sync)
				return _cultureDictionary.Keys.ToList();
		}

		public IList<string> GetSections(CultureInfo culture)
		{
			lock (_sync)
				return CombineAllMatchingCultures(culture, cultureStrings => cultureStrings.GetSections());
		}

		public IList<string> GetSectionKeys(CultureInfo culture, string section)
		{
			if (section == null)
				throw new ArgumentNullException(nameof(section));
			lock (_sync)
				return CombineAllMatchingCultures(culture, cultureStrings => cultureStrings.GetSectionKeys(section));
		}

		private void AddCultureTranslation(ITranslationDocument translationDocument)
		{
			foreach (ITranslationParser parser in _parsers)
			{
				ITranslationSection translations;
				try
				{
					// Each parser that is tried opens and disposes its own stream from the
					// document.
					using (Stream stream = translationDocument.GetStream())
						translations = parser.Parse(translationDocument.Name, stream);
				}
				catch (Exception ex)
				{
					// A failing parser is logged and the next one is tried. If no parser returns a
					// section, the document adds nothing.
					Log.Error($"Unable to parse {translationDocument.Name}", ex);
					translations = null;
				}

				if (translations != null)
				{
					int addedCount = 0;
					lock (_sync)
					{
						if (!_cultureDictionary.TryGetValue(translations.Culture, out CultureStrings cultureStrings))
							_cultureDictionary.Add(translations.Culture, cultureStrings = new CultureStrings());

						foreach (KeyValuePair<SectionAndKey, string> translation in translations.Translations)
						{
							// An existing value for the same section and key is kept, and the new
							// one is only logged when it differs. This check also keeps
							// CultureStrings.Add away from Dictionary.Add's duplicate-key
							// exception.
							if (cultureStrings.GetTranslation(translation.Key.Section, translation.Key.Key) is string existingValue)
							{
								if (!string.Equals(existingValue, translation.Value, StringComparison.InvariantCulture) && Log.IsInfoEnabled)
									Log.Info($"The key '{translation.Key}' already has value '{existingValue}' which takes precedence over value '{translation.Value}' from '{translationDocument.Name ?? "???"}' is ignored.");
							}
							else
							{
								cultureStrings.Add(translation.Key.Section, translation.Key.Key, translation.Value);
								++addedCount;
							}
						}
					}

					if (Log.IsDebugEnabled)
						Log.Debug($"Loaded {addedCount} ({translations.Culture}) translation key(s) from '{translationDocument.Name}' (using {parser.GetType().Name}).");

					// Only the first parser that succeeds is used for a document.
					break;
				}
			}
		}

		private string RunForAllMatchingCultures(CultureInfo culture, Func<CultureStrings, string> func)
		{
			if (culture != null)
			{
				// For de-AT with parent fallback on, de-AT is tried first, then de. The parent of
				// de is the invariant culture, which ends the loop, so the fallback culture is
				// tried last. With fallback off, the do-while still checks the given culture once.
				// A null culture goes straight to the fallback.
				do
				{
					if (_cultureDictionary.TryGetValue(culture, out CultureStrings value) && func(value) is string translation)
						return translation;
					culture = culture.Parent;
				}
				while (FallbackToParentCulture && !culture.Equals(CultureInfo.InvariantCulture));
			}

			CultureStrings cultureStrings;
			if (!_cultureDictionary.TryGetValue(FallbackCulture, out cultureStrings))
				return null;
			return func(cultureStrings);
		}

		private IList<TResult> CombineAllMatchingCultures<TResult>(
			CultureInfo culture,
			Func<CultureStrings, IEnumerable<TResult>> func)
		{
			List<TResult> list = new List<TResult>();
			if (culture != null)
			{
				do
				{
					// GetSectionKeys returns null for a missing section, and the type test skips
					// it. Union drops duplicates: keys {A,B} from de-AT and {B,C} from de give
					// A,B,C.
					if (_cultureDictionary.TryGetValue(culture, out CultureStrings value) && func(value) is IEnumerable<TResult> collection)
						list = list.Union(collection).ToList();
					culture = culture.Parent;
				}
				while (FallbackToParentCulture && !culture.Equals(CultureInfo.InvariantCulture));
			}

			CultureStrings cultureStrings;
			if (_cultureDictionary.TryGetValue(FallbackCulture, out cultureStrings) && func(cultureStrings) is IEnumerable<TResult> fallbackCollection)
				list = list.Union(fallbackCollection).ToList();

			return list.Distinct().ToList();
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private class CultureStrings
		{
			/// <summary>
			/// Outer keys are upper-cased section names and inner keys are upper-cased keys, so
			/// GetSections returns upper-cased names.
			/// </summary>
			private readonly Dictionary<string, IDictionary<string, string>> _sectionDictionary = new Dictionary<string, IDictionary<string, string>>();

			public IEnumerable<string> GetSections()
			{
				return _sectionDictionary.Keys;
			}

			public IEnumerable<string> GetSectionKeys(string section)
			{
				return !_sectionDictionary.TryGetValue(section.ToUpperInvariant(), out IDictionary<string, string> dictionary) ? null : dictionary.Keys;
			}

			public void Add(string section, string key, string translationText)
			{
				if (!_sectionDictionary.TryGetValue(section.ToUpperInvariant(), out IDictionary<string, string> dictionary))
					_sectionDictionary.Add(section.ToUpperInvariant(), dictionary = new Dictionary<string, string>());
				dictionary.Add(key.ToUpperInvariant(), translationText);
			}

			public string GetTranslation(string section, string key)
			{
				return !_sectionDictionary.TryGetValue(section.ToUpperInvariant(), out IDictionary<string, string> dictionary) ? null : dictionary.TryGetValue(key.ToUpperInvariant(), out string translation) ? translation : null;
			}
		}
	}
}
