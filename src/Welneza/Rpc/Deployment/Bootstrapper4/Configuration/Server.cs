using System;

namespace Welneza.Rpc.Deployment.Bootstrapper4.Configuration
{
    /// <summary>
    /// A deployment server; equal when the host (in any case) and the port are.
    /// </summary>
    public class Server
    {
        public const int DefaultPort = 8000;

        public string Hostname { get; set; }

        /// <summary>
        /// 0 means DefaultPort.
        /// </summary>
        public int Port { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Server other &&
                   string.Equals(Hostname, other.Hostname, StringComparison.OrdinalIgnoreCase) &&
                   (Port > 0 ? Port : DefaultPort) == (other.Port > 0 ? other.Port : DefaultPort);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Hostname ?? string.Empty);
        }
    }
}
