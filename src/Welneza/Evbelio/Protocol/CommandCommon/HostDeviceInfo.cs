/*
 * Read-only record of a host device's firmware version, modem presence and SIM number, all set
 * once in the constructor.
 */
namespace Welneza.Evbelio.Protocol.CommandCommon
{
    public class HostDeviceInfo
    {
        public string FirmwareVersion { get; }
        public bool ModemAvailable { get; }

        public string SimNumber { get; }
        /// <summary>
        /// Whitespace-only versions count as unavailable, so " " gives false while "1.0" gives
        /// true.
        /// </summary>
        public bool FirmwareVersionAvailable => !string.IsNullOrWhiteSpace(FirmwareVersion);

        public HostDeviceInfo(string firmwareVersion = null, bool modemAvailable = false, string simNumber = null)
        {
            FirmwareVersion = firmwareVersion;
            ModemAvailable = modemAvailable;
            SimNumber = simNumber;
        }
    }
}
