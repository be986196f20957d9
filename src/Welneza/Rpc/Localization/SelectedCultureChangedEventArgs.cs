/*
 * Carries the culture before and after a change, as SingleTranslator raises it when
 * SelectedCulture changes.
 */
using System;
using System.Globalization;

namespace Welneza.Rpc.Localization
{
    public class SelectedCultureChangedEventArgs : EventArgs
    {
        public SelectedCultureChangedEventArgs(CultureInfo oldCulture, CultureInfo newCulture)
        {
            OldCulture = oldCulture;
            NewCulture = newCulture;
        }

        public CultureInfo OldCulture { get; }

        public CultureInfo NewCulture { get; }
    }
}
