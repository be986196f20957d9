/*
 * Implements the configuration interface by reporting every item as unset: each getter returns
 * null whatever name it is given.
 */
using System;

namespace Welneza.Common.Utility.Configuration {
    public class NullConfigurationManager : IConfigurationManager {
        public bool? GetFlag(string item) {
            return default(bool?);
        }

        public int? GetInt(string item) {
            return default(int?);
        }

        public TimeSpan? GetDuration(string item) {
            return default(TimeSpan?);
        }

        public string GetText(string item) {
            return default(string);
        }

        public T? GetEnum<T>(string item) where T : struct {
            return default(T?);
        }
    }
}
