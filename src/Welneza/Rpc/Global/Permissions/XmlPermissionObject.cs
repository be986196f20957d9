/*
 * Maps one permission object from XML, with nested objects as child elements and its settings as
 * attributes. The raw attribute strings are kept as read, and the methods turn them into a flag or
 * OperationType lists on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Welneza.Rpc.Global.Types;


namespace Welneza.Rpc.Global.Permissions
{
    public class XmlPermissionObject
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlElement("object")]
        public List<XmlPermissionObject> PermissionObjects { get; set; }
        [XmlAttribute("available-operations")]
        public string AvailablePermissionsValue { get; set; }
        [XmlAttribute("default-granted-operations")]
        public string DefaultPermissionsValue { get; set; }
        [XmlAttribute("sysadmin-granted-operations")]
        public string SysAdminPermissionsValue { get; set; }
        [XmlAttribute("supports-instances")]
        public string SupportsInstancesValue { get; set; }

        /// <summary>
        /// False when the attribute is missing or not a boolean; bool.TryParse accepts true in any
        /// casing.
        /// </summary>
        public bool SupportsInstances()
        {
            return (bool.TryParse(SupportsInstancesValue, out var result) && result);
        }

        /// <summary>
        /// Returns null, not an empty list, when the attribute is missing or empty. Otherwise each
        /// comma-separated name must match an OperationType member, so two names give two values in
        /// order, and an unknown name or an empty segment makes Enum.Parse throw.
        /// </summary>
        public IList<OperationType> DefaultPermissions()
        {
            if (string.IsNullOrEmpty(DefaultPermissionsValue))
                return null;

            return DefaultPermissionsValue.Split(',').Select(d => (OperationType)Enum.Parse(typeof(OperationType), d)).ToList();
        }

        /// <summary>
        /// Parsed the same way as DefaultPermissions.
        /// </summary>
        public IList<OperationType> AvailablePermissions()
        {
            if (string.IsNullOrEmpty(AvailablePermissionsValue))
                return null;

            return AvailablePermissionsValue.Split(',').Select(d => (OperationType)Enum.Parse(typeof(OperationType), d)).ToList();
        }

        public IList<OperationType> SysAdminPermissions()
        {
            if (string.IsNullOrEmpty(SysAdminPermissionsValue))
                return null;

            return SysAdminPermissionsValue.Split(',').Select(d => (OperationType)Enum.Parse(typeof(OperationType), d)).ToList();
        }
    }
}
