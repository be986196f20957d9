namespace System
{
    public static class ModuleExtensions
    {
        /// <summary>
        /// Gets the module name.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static string GetModule(this Type type)
        {
            // Returns the third dot-separated namespace segment, e.g. "Welneza.Rpc.Logging.X"
            // gives "Logging"; fewer than three segments throws IndexOutOfRangeException.
            return type.Namespace?.Split('.')[2];
        }

        /// <summary>
        /// Gets the module name.
        /// </summary>
        /// <param name="moduleNamespace">The type namespace.</param>
        /// <returns></returns>
        public static string GetModule(this string moduleNamespace)
        {
            return moduleNamespace?.Split('.')[2];
        }
    }
}
