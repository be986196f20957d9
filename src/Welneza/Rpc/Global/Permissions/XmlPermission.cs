/*
 * Maps a "permissions" root element in its own XML namespace for XmlSerializer, reading the base
 * attribute and every repeated "object" child.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welneza.Rpc.Global.Permissions
{
    [Serializable]
    [XmlRoot("permissions", Namespace = "urn://Welneza.Rpc.Permissions")]
    public class XmlPermission
    {
        [XmlAttribute("base")]
        public string Base { get; set; }

        [XmlElement("object")]
        public List<XmlPermissionObject> PermissionObjects { get; set; }
    }
}
