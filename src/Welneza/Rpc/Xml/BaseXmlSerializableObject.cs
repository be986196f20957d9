using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Welneza.Rpc.Xml
{
    /// <summary>
    /// Base of the objects that read and write their own XML.
    /// </summary>
    [Serializable]
    public abstract class BaseXmlSerializableObject : IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public abstract void ReadXml(XmlReader reader);

        public abstract void WriteXml(XmlWriter writer);

        /// <summary>
        /// Steps past the current element and its content.
        /// </summary>
        protected static void MoveToNextItem(XmlReader reader)
        {
            reader.Skip();
        }
    }
}
