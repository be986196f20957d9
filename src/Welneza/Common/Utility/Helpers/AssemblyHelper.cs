/*
 * Resolves the entry assembly once and caches it.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Welneza.Common.Utility.Helpers
{
    public static class AssemblyHelper
    {
        #region Fields

        private static Assembly _entryAssembly;
        #endregion Fields

        #region Methods

        public static Assembly GetEntryAssembly()
        {
            if (_entryAssembly == null)
            {
                // Prefers the single loaded assembly carrying EntryAssemblyAttribute (two such
                // assemblies make SingleOrDefault throw), then the runtime entry assembly, then
                // the assembly that called this method.
                _entryAssembly = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(a => a.GetCustomAttribute<EntryAssemblyAttribute>() != null)
                                 ?? Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            }

            return _entryAssembly;
        }
        #endregion Methods
    }
}
