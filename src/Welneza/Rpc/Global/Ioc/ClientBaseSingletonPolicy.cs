/*
 * Makes every container instance whose plugin type derives from NonGenericWcfClientBase or is
 * assignable to IProxy a singleton; other lifecycles stay untouched.
 */
using StructureMap;
using StructureMap.Graph;
using StructureMap.Pipeline;
using Welneza.Rpc.Wcf.Client;

namespace Welneza.Rpc.Global.Ioc {
    public class ClientBaseSingletonPolicy : IInstancePolicy {
        public void Apply(System.Type pluginType, Instance instance) {

            if (typeof(NonGenericWcfClientBase).IsAssignableFrom(pluginType) ||
                typeof(IProxy).IsAssignableFrom(pluginType)) {

                instance.SetLifecycleTo<SingletonLifecycle>();

            }
        }
    }
}
