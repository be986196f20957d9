using System.Collections.Generic;

namespace Welneza.Evbelio.Protocol.Commands
{
    /// <summary>
    /// A group the authorized user belongs to, with its roles.
    /// </summary>
    public class GroupInfo
    {
        public GroupInfo(string name, List<RoleInfo> roles)
        {
            Name = name;
            Roles = roles;
        }

        public string Name { get; }

        public IReadOnlyList<RoleInfo> Roles { get; }
    }

    public class RoleInfo
    {
        public RoleInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
