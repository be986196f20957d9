/*
 * Size units from bytes to terabytes, numbered 0 upward, plus Auto.
 */
namespace Welneza.Common.Wpf.Converters
{
  public enum DataSizeType
  {
    Bytes = 0,

    KiloBytes,

    MegaBytes,

    GigaBytes,

    TerraBytes,

    Auto
  }
}
