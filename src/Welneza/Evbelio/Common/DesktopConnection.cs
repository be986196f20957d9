/*
 * Byte-sized connection choices: Rdp, Vnc or Info, numbered 0 to 2.
 */
namespace Welneza.Evbelio.Common
{

public enum DesktopConnection : byte
{
  Rdp,
  Vnc,
  Info
}

}
