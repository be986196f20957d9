/*
 * Returns an XmlSerializer for a given Type.
 */
using System;
using System.Xml.Serialization;

namespace Welneza.Rpc.Xml
{
    public interface IXmlSerializerFactory
    {
        XmlSerializer GetSerializer(Type type);
    }
}
