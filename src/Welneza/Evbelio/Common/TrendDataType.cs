/*
 * Byte trend series kinds: the Rim values run from 0 to 5, and EcmDefault is 100.
 */
namespace Welneza.Evbelio.Common
{
  public enum TrendDataType : byte
  {
    RimModemCableAttenuation = 0,
    RimModemSignalNoiseRatio = 1,
    RimModemRxPower = 2,
    RimModemCableResistance = 3,
    RimPowerStatus = 4,
    RimInvalidPowerStatus = 5,
    EcmDefault = 100
  }
}
