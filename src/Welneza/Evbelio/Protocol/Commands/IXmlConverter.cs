using System.Xml;

namespace Welneza.Evbelio.Protocol.Commands
{

/// <summary>
/// XML <= ==> Object conversions.
/// </summary>
public interface IXmlConverter
{
  void CreateXml(XmlElement xml);

  void ParseXml(XmlNode xml);
}
}
