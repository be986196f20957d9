/*
 * Callback that receives a progress value, a section name and the command result text.
 */
namespace Welneza.Evbelio.Protocol.Protocol
{
  public delegate void CommandProgressDelegate(int progress, string section, string commandResult);
}
