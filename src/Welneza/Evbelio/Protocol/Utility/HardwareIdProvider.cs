/*
 * Hashes the machine name and the physical addresses of the non-loopback network interfaces into a
 * Guid with MD5, whose 16-byte digest fills a Guid exactly.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Welneza.Evbelio.Protocol.Utility
{
  /// <summary>
  /// Derives a stable id from the machine name and the physical addresses of its network
  /// interfaces.
  /// </summary>
  public class HardwareIdProvider : IHardwareIdProvider
  {
    private readonly Lazy<Guid> _hardwareId = new Lazy<Guid>(CreateHardwareId);

    public Guid HardwareId => _hardwareId.Value;

    private static Guid CreateHardwareId()
    {
      // Empty addresses are dropped, and the ordinal sort gives the same id whatever order the
      // system lists the interfaces in.
      var addresses = NetworkInterface.GetAllNetworkInterfaces()
        .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
        .Select(n => n.GetPhysicalAddress().ToString())
        .Where(a => a.Length > 0)
        .OrderBy(a => a, StringComparer.Ordinal);
      using (var md5 = MD5.Create())
      {
        return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + string.Join("|", addresses))));
      }
    }
  }
}
