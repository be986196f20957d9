namespace Welneza.Evbelio.Protocol.Protocol
{
  /// <summary>
  /// Identifies the block type.
  /// </summary>
  public enum BlockType : byte
  {
    /// <summary>
    /// The block is a Command with an XML envelope.
    /// </summary>
    Command = 0x01,

    /// <summary>
    /// The block is a Response to a Command.
    /// </summary>
    Response = 0x02,

    /// <summary>
    /// The block is a incoming Notification with an XML envelope.
    /// </summary>
    Notification = 0x03,

    /// <summary>
    /// The block is not part of the envelope but part of a stream.
    /// </summary>
    Stream = 0x04
  }
}
