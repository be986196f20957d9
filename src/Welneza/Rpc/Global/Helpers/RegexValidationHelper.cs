/*
 * Checks strings against fixed regular expressions chosen by RegexValidationType, and a type with
 * no rule accepts any value.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Welneza.Rpc.Global.Types;

namespace Welneza.Rpc.Global.Helpers
{
    public static class RegexValidationHelper
    {
        private const string Ip = @"((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\.){3}(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)";
        /// <summary>
        /// This matches ports 0 to 65535 without leading zeros: 65535 passes, while 65536 and 080
        /// do not.
        /// </summary>
        private const string Port = @"(6553[0-5]|655[0-2]\d|65[0-4]\d\d|6[0-4]\d{3}|[1-5]\d{4}|[1-9]\d{0,3}|0)";

        /// <summary>
        /// KeyIsValueCommaSeparated accepts text like "a=1,b=": each key is non-empty, a value may
        /// be empty, and neither may contain = or a comma.
        /// </summary>
        private static readonly IDictionary<RegexValidationType, Regex> Rules = new Dictionary<RegexValidationType, Regex>
        {
            { RegexValidationType.IpPort, new Regex("^" + Ip + ":" + Port + "$") },
            { RegexValidationType.Numeric, new Regex(@"^\d+$") },
            { RegexValidationType.KeyIsValueCommaSeparated, new Regex(@"^[^=,]+=[^=,]*(,[^=,]+=[^=,]*)*$") },
            { RegexValidationType.IpOnly, new Regex("^" + Ip + "$") }
        };

        /// <summary>
        /// Whether the value follows the rule; None accepts everything.
        /// </summary>
        public static bool ApplyRegexValidation(this string value, RegexValidationType type)
        {
            // A null value fails every rule that exists.
            return !Rules.TryGetValue(type, out var rule) || (value != null && rule.IsMatch(value));
        }
    }
}
