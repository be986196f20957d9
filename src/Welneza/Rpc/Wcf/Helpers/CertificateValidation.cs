/*
 * Delegate shape for a check that takes an X509Certificate2 and returns true or false.
 */
using System.Security.Cryptography.X509Certificates;

namespace Welneza.Rpc.Wcf.Helpers
{
    public delegate bool ValidateServerCertificateDelegate(X509Certificate2 certificate);
}
