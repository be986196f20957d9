/*
 * Marks a command as incoming or outgoing.
 */
namespace Welneza.Evbelio.Protocol.Protocol
{
  public enum CommandDirection
  {
    Incoming,

    Outgoing
  }
}
