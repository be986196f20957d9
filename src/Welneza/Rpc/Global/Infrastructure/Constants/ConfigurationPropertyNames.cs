namespace Welneza.Rpc.Global.Infrastructure.Constants
{
    public static class ConfigurationPropertyNames
    {
        /// <summary>
        /// Justification for names that follow the configuration's names rather than the
        /// naming convention.
        /// </summary>
        public const string NamingConvention = "Names follow the stored configuration.";
    }
}
