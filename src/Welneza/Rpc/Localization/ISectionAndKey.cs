/*
 * Exposes a read-only Section and Key, the pair the translators take to look up text.
 */
namespace Welneza.Rpc.Localization
{
    public interface ISectionAndKey
    {
        string Section { get; }
        string Key { get; }
    }
}
