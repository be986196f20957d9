/*
 * Contract for fetching an X509 certificate asynchronously; the token lets a caller cancel a
 * pending fetch.
 */
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Welneza.Evbelio.Common
{
  //----------------------------------------------------------------------------
  public interface ICertificateProvider
  {
    Task<X509Certificate2> GetCertificateAsync(CancellationToken cancellationToken);
  }
}
