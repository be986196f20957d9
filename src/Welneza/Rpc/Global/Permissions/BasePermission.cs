/*
 * Models permissions as a tree. Each node names itself and links to its parent, so a node can
 * build its dotted path, or that path with an operation appended. The typed subclass only adds a
 * parent cast, and the implicit conversion lets a node stand wherever its path string is expected.
 */
using System.Collections.Generic;
using System.Linq;
using Welneza.Rpc.Global.Types;

namespace Welneza.Rpc.Global.Permissions
{
    public abstract class BasePermission
    {
        protected BasePermission(BasePermission parent, IList<OperationType> availablePermissions, IList<OperationType> defaultPermissions)
        {
            AvailablePermissions = availablePermissions;
            DefaultPermissions = defaultPermissions;
            Parent = parent;
        }

        public BasePermission Parent { get; }

        public abstract string Name { get; }

        public IList<OperationType> AvailablePermissions { get; }

        public IList<OperationType> DefaultPermissions { get; }

        public string this[OperationType key]
        {
            // First throws InvalidOperationException when key is not listed in
            // AvailablePermissions, so only offered operations yield a string.
            get { return this.Path + "." + AvailablePermissions.First(p => p == key); }
        }

        public string Path
        {
            get
            {
                if (this.Parent == null)
                {
                    return this.Name;
                }

                // Recurses up to the root: a root named A with a child B gives "A.B", and the
                // indexer then adds a dot and the operation.
                return this.Parent.Path + "." + this.Name;
            }
        }

        public static implicit operator string(BasePermission permission)
        {
            return permission.Path;
        }
    }

    public abstract class TypedBasePermission<T> : BasePermission
        where T : BasePermission
    {
        protected TypedBasePermission(T parent, IList<OperationType> availablePermissions, IList<OperationType> defaultPermissions)
            : base(parent, availablePermissions, defaultPermissions)
        {
        }

        /// <summary>
        /// The constructor only accepts a T, so this cast succeeds for any parent and gives null at
        /// a root.
        /// </summary>
        public T TypedParent => (T)this.Parent;
    }

}
