/*
 * Wraps Newtonsoft.Json's JsonConvert and passes the same settings to every serialize and
 * deserialize call.
 */
using System;
using Newtonsoft.Json;

namespace Welneza.Rpc.Json
{
    /// <summary>
    /// JSON through Newtonsoft.Json; null settings mean its defaults.
    /// </summary>
    public class JsonConverter : IJsonConverter
    {
        private readonly JsonSerializerSettings _settings;

        public JsonConverter(JsonSerializerSettings settings)
        {
            // The settings object is kept by reference, so later changes the caller makes to it
            // affect every call.
            _settings = settings ?? new JsonSerializerSettings();
        }

        public string From<TResult>(TResult item)
        {
            return JsonConvert.SerializeObject(item, _settings);
        }

        public TResult To<TResult>(string text) where TResult : class
        {
            return JsonConvert.DeserializeObject<TResult>(text, _settings);
        }

        public object To(Type type, string text)
        {
            // This is for a type known only at run time, and the caller casts the result.
            return JsonConvert.DeserializeObject(text, type, _settings);
        }
    }
}
