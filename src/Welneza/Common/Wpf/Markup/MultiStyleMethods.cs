/*
 * Merges one WPF Style into another in place.
 */
using System;
using System.Reflection;
using System.Windows;

namespace Welneza.Common.Wpf.Markup {
    public static class MultiStyleMethods {
        public static void Merge(this Style style1, Style style2) {
            if (style1 == null) {
                throw new ArgumentNullException(nameof(style1));
            }
            if (style2 == null) {
                throw new ArgumentNullException(nameof(style2));
            }
            // Prefer derived/inherited TargetType.
            if (style1.TargetType.IsAssignableFrom(style2.TargetType)) {
                style1.TargetType = style2.TargetType; // Change to more derived type.
            }
            // Merge any inherited styles (recursive).
            if (style2.BasedOn != null) {
                // The base chain is merged first, so its setters and triggers come before style2's
                // own in style1's collections.
                Merge(style1, style2.BasedOn);
            }
            // Copy across any setters and triggers.
            foreach (SetterBase setter in style2.Setters) {
                // The same setter and trigger objects are added by reference, so they end up
                // shared between styles.
                style1.Setters.Add(setter);
            }
            foreach (TriggerBase trigger in style2.Triggers) {
                style1.Triggers.Add(trigger);
            }
            // Copy across any resources.
            foreach (var key in style2.Resources.Keys) {
                // A resource key already in style1 is overwritten by style2's entry.
                style1.Resources[key] = style2.Resources[key];
            }
        }
    }
}
