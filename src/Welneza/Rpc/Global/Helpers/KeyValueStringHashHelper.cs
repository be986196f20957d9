/*
 * Reads and edits a flat parameter string made of repeated "#key%value" pairs, such as
 * "#1%abc#2%42". Keys are integers, enum values converted to int, or enum member names in the
 * generic ConvertToDictionary. Get, GetAs and AddOrUpdate search ordinally for "#key%" and treat
 * the text up to the next "#" as the value, so values must not contain "#". FromDictionary writes
 * the format that ConvertToDictionary reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Welneza.Rpc.Global.Attributes;

namespace Welneza.Rpc.Global.Helpers
{
    public static class KeyValueStringHashHelper
    {
        private const string ParameterDelimiterString = "#";
        private const string KeyValueDelimiterString = "%";
        private static readonly char[] ParameterDelimiter = ParameterDelimiterString.ToCharArray();
        private static readonly char[] KeyValueDelimiter = KeyValueDelimiterString.ToCharArray();

        /// <summary>
        /// For example, "#1%abc#2%" gives {1: "abc", 2: ""}. A key that does not parse becomes 0,
        /// and a repeated key makes Add throw.
        /// </summary>
        public static Dictionary<int, string> ConvertToDictionary(string parameterString)
        {
            var itemsDictionary = new Dictionary<int, string>();
            var parameterStrings = parameterString.Split(ParameterDelimiter, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in parameterStrings)
            {
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }

                var keyValue = item.Split(KeyValueDelimiter, StringSplitOptions.RemoveEmptyEntries);
                int.TryParse(keyValue[0], out var parameterIndex);
                itemsDictionary.Add(parameterIndex, keyValue.Length > 1 ? keyValue[1] : string.Empty);
            }

            return itemsDictionary;
        }

        /// <summary>
        /// Keys are enum member names, and each value is converted to the type named by the
        /// DataTypeAttribute on its member. A member without that attribute, or an item with no
        /// value, throws on indexing.
        /// </summary>
        public static Dictionary<TEnum, object> ConvertToDictionary<TEnum>(string parameterString) where TEnum : struct
        {
            var itemsDictionary = new Dictionary<TEnum, object>();
            var enumType = typeof(TEnum);
            var parameterStrings = parameterString.Split(ParameterDelimiter, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in parameterStrings)
            {
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }

                var keyValue = item.Split(KeyValueDelimiter, StringSplitOptions.RemoveEmptyEntries);
                var enumName = keyValue[0];
                var stringValue = keyValue[1];
                var enumValue = (TEnum)Enum.Parse(enumType, enumName);
                var memberInfo = enumType.GetMember(enumValue.ToString())[0];
                var dataTypeAttribute = (DataTypeAttribute)memberInfo.GetCustomAttributes(typeof(DataTypeAttribute), false)[0];
                itemsDictionary.Add(enumValue, Convert.ChangeType(stringValue, dataTypeAttribute.Type));
            }

            return itemsDictionary;
        }

        /// <summary>
        /// Writes one "#key%value" pair per entry in the dictionary's enumeration order; for
        /// example, {1: "abc"} gives "#1%abc".
        /// </summary>
        public static string FromDictionary(Dictionary<int, string> dictionary)
        {
            var stringBuilder = new StringBuilder();
            foreach (var item in dictionary.Keys)
            {
                stringBuilder.Append(string.Format("{0}{1}{2}{3}", ParameterDelimiterString, item, KeyValueDelimiterString, dictionary[item]));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// For parameter 2 and "#1%abc#2%42", the lookup "#2%" is found at 6, so start is 9. With
        /// no later "#", end is 11 and the result is "42". Both delimiters are part of the lookup,
        /// so "#1%" never matches "#12%". A missing key or a null string returns empty.
        /// </summary>
        public static string Get(Enum parameter, string parameterString)
        {
            var numParameter = Convert.ToInt32(parameter);
            var parameterLookup = ParameterDelimiterString + numParameter + KeyValueDelimiterString;
            var position = parameterString?.IndexOf(parameterLookup, StringComparison.Ordinal) ?? -1;
            if (position < 0)
            {
                return string.Empty;
            }

            var start = position + parameterLookup.Length;
            var end = parameterString.IndexOf(ParameterDelimiterString, start, StringComparison.Ordinal);
            if (end < 0)
            {
                end = parameterString.Length;
            }

            return parameterString.Substring(start, end - start);
        }

        /// <summary>
        /// An empty stored value and a missing key both return default(T). Enums are parsed with
        /// Enum.Parse, and other types go through Convert.ChangeType.
        /// </summary>
        public static T GetAs<T>(Enum parameter, string parameterString)
        {
            var value = Get(parameter, parameterString);
            if (string.IsNullOrEmpty(value))
            {
                return default(T);
            }
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), value);
            }
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public static string AddOrUpdate(int parameterId, object value, string parameterString)
        {
            var parameterLookup = ParameterDelimiterString + parameterId + KeyValueDelimiterString;
            return InternalAddOrUpdate(parameterLookup, value, parameterString);
        }

        public static string AddOrUpdate(Enum parameter, object value, string parameterString)
        {
            var numParameter = Convert.ToInt32(parameter);
            var parameterLookup = ParameterDelimiterString + numParameter + KeyValueDelimiterString;
            return InternalAddOrUpdate(parameterLookup, value, parameterString);
        }

        /// <summary>
        /// When the key is absent, the pair is appended; a null string concatenates as empty. When
        /// it is present, only the text between "%" and the next "#" of the first match is
        /// replaced. For example, setting key 1 to "x" in "#1%abc#2%42" gives start 3 and end 6,
        /// producing "#1%x#2%42".
        /// </summary>
        private static string InternalAddOrUpdate(string parameterLookup, object value, string parameterString)
        {
            var position = parameterString?.IndexOf(parameterLookup, StringComparison.Ordinal) ?? -1;
            if (position < 0)
            {
                return parameterString + parameterLookup + Convert.ToString(value);
            }

            var start = position + parameterLookup.Length;
            var end = parameterString.IndexOf(ParameterDelimiterString, start, StringComparison.Ordinal);
            if (end < 0)
            {
                end = parameterString.Length;
            }

            return parameterString.Substring(0, start) + Convert.ToString(value) + parameterString.Substring(end);
        }
    }
}
