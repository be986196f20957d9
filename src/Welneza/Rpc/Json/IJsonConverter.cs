/*
 * From turns a value into text; To turns text back into a value, typed by a class type argument or
 * by a runtime Type.
 */
namespace Welneza.Rpc.Json
{
    public interface IJsonConverter
    {
        string From<TResult>(TResult item);
        TResult To<TResult>(string text) where TResult : class;
        object To(System.Type type, string text);
    }
}
