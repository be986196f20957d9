using System.Xml.Serialization;

namespace Welneza.Evbelio.Protocol.Protocol
{
  public enum StreamCompression
  {
    // ReSharper disable InconsistentNaming

    [XmlEnum("none")]
    None,

    /// <summary>
    /// XML names used on the wire for the compression mode.
    /// </summary>
    [XmlEnum("per-packet")]
    PerPacket,

    [XmlEnum("per-stream")]
    PerStream,

    // ReSharper restore InconsistentNaming
  }
}
