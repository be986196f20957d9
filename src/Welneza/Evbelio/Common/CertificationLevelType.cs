/*
 * Byte-sized certification level: Badge is 0, Certificate is 1.
 */
namespace Welneza.Evbelio.Common
{
  public enum CertificationLevelType : byte
  {
    Badge = 0,

    Certificate = 1
  }
}
