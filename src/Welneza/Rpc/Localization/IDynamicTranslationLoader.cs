/*
 * A translation loader that also raises an Updated event with plain EventArgs.
 */
using System;

namespace Welneza.Rpc.Localization
{
    public interface IDynamicTranslationLoader : ITranslationLoader
    {
        event EventHandler<EventArgs> Updated;
    }
}
