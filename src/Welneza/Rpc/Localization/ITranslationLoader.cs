/*
 * Hands out translation documents through GetTranslationDocuments and exposes a
 * NewTranslationDocumentLoaded event with its own event args type.
 */
using System;
using System.Collections.Generic;

namespace Welneza.Rpc.Localization
{
    public interface ITranslationLoader
    {
        IEnumerable<ITranslationDocument> GetTranslationDocuments();

        event EventHandler<NewTranslationDocumentLoadedEventArgs> NewTranslationDocumentLoaded;
    }
}
