using System.Collections.Generic;
using System.Linq;

namespace Welneza.Rpc.Global.Permissions
{
    /// <summary>
    /// A permission of the tree that the permissions XML describes; named by its object's id.
    /// </summary>
    public class XmlPermissionNode : TypedBasePermission<XmlPermissionNode>
    {
        public XmlPermissionNode(XmlPermissionNode parent, XmlPermissionObject permissionObject)
            : base(parent, permissionObject.AvailablePermissions(), permissionObject.DefaultPermissions())
        {
            Name = permissionObject.Id;
            Children = (permissionObject.PermissionObjects ?? new List<XmlPermissionObject>()).Select(o => new XmlPermissionNode(this, o)).ToList();
        }

        public override string Name { get; }

        public IList<XmlPermissionNode> Children { get; }

        /// <summary>
        /// The top permissions of the XML, each with its tree.
        /// </summary>
        public static IList<XmlPermissionNode> CreateTree(XmlPermission permissions)
        {
            return (permissions.PermissionObjects ?? new List<XmlPermissionObject>()).Select(o => new XmlPermissionNode(null, o)).ToList();
        }
    }
}
