/*
 * Returns a new JsonConverter built with a null argument on every call, instead of sharing one
 * instance.
 */
using Welneza.Rpc.Json;

namespace Welneza.Rpc.Global.Helpers
{
    public static class JsonHelper
    {
        public static IJsonConverter GetJsonConverter()
        {
            return new JsonConverter(null);
        }
    }
}
