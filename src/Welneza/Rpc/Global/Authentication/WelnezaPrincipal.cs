using System;
using System.Security.Principal;

namespace Welneza.Rpc.Global.Authentication
{
    public class WelnezaPrincipal : IPrincipal
    {
        public WelnezaPrincipal(Guid id, string userName)
        {
            this.Id = id;
            this.Identity = new GenericIdentity(userName);
        }

        /// <summary>
        /// Gets an id for the user.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Gets the username.
        /// </summary>
        public string UserName
        {
            get
            {
                return this.Identity.Name;
            }
        }

        /// <summary>
        /// Gets the identity of the principal.
        /// </summary>
        public IIdentity Identity { get; }

        /// <summary>
        /// Role checks are not supported.
        /// </summary>
        /// <param name="role">
        /// The role to check for.
        /// </param>
        /// <exception cref="NotSupportedException">
        /// Always thrown.
        /// </exception>
        public bool IsInRole(string role)
        {
            throw new NotSupportedException();
        }
    }
}
