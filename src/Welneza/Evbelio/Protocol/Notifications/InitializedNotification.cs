using System;
using System.Xml;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Notifications
{
    /// <summary>
    /// Initialized Notification
    /// </summary>
    [Notification("Initialized", RequireRegistration = false)]
    public class InitializedNotification : IPortalNotification
    {
        /// <summary>
        /// Gets or sets the address of a evbelio instance.
        /// </summary>
        /// <value>
        /// The address allocated by the portal.
        /// </value>
        public EvbelioAddress Address { get; set; }

        /// <summary>
        /// Gets or sets the instance id.
        /// </summary>
        public Guid InstanceId { get; set; }

        /// <summary>
        /// Gets or sets the system id.
        /// </summary>
        public Guid? SystemId { get; set; }

        /// <summary>
        /// Gets or sets the parent instance id.
        /// </summary>
        public Guid? ParentInstanceId { get; set; }

        /// <summary>
        /// Gets or sets information about the logged in principal.
        /// </summary>
        /// <value>The principal.</value>
        public PrincipalInformation? Principal { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is connected to server. Either directly of indirectly.
        /// </summary>
        public bool IsConnectedToServer { get; set; }

        /// <summary>
        /// Optional values are written only when present, so a reader can tell a missing id from
        /// Guid.Empty. InstanceId and IsConnectedToServer are always written.
        /// </summary>
        public XmlElement CreateNotification()
        {
            var xmlElement = EvbelioCommandHelper.CreateCommand("Initialized");
            EvbelioCommandHelper.AddAttribute(xmlElement, "address", Address);
            EvbelioCommandHelper.AddAttribute(xmlElement, "instance-id", InstanceId);
            if (SystemId != null) EvbelioCommandHelper.AddAttribute(xmlElement, "system-id", SystemId.Value);
            if (ParentInstanceId != null) EvbelioCommandHelper.AddAttribute(xmlElement, "parent-instance-id", ParentInstanceId.Value);
            EvbelioCommandHelper.AddAttribute(xmlElement, "is-connected-to-server", IsConnectedToServer);
            // Copies the property into a local so the block below reads one reference. The null
            // check on the next line still reads the property.
            var principal = Principal;
            if (Principal != null)
            {
                var xmlPrincipal = EvbelioCommandHelper.AddElement(xmlElement, "Principal");
                // Empty strings are left out on purpose, so after a round trip an empty name comes
                // back the same as a missing one. The Guid ids are always written, even when they
                // equal Guid.Empty.
                if (!string.IsNullOrEmpty(principal.Name)) EvbelioCommandHelper.AddAttribute(xmlPrincipal, "name", principal.Name);
                EvbelioCommandHelper.AddAttribute(xmlPrincipal, "user-id", principal.UserId);
                if (!string.IsNullOrEmpty(principal.Description)) EvbelioCommandHelper.AddAttribute(xmlPrincipal, "description", principal.Description);
                EvbelioCommandHelper.AddAttribute(xmlPrincipal, "company-id", principal.CompanyId);
                if (!string.IsNullOrEmpty(principal.CompanyName)) EvbelioCommandHelper.AddAttribute(xmlPrincipal, "company-name", principal.CompanyName);
                EvbelioCommandHelper.AddAttribute(xmlPrincipal, "root-company-id", principal.RootCompanyId);
                if (!string.IsNullOrEmpty(principal.RootCompanyName)) EvbelioCommandHelper.AddAttribute(xmlPrincipal, "root-company-name", principal.RootCompanyName);
                if (!string.IsNullOrEmpty(principal.Token)) EvbelioCommandHelper.AddAttribute(xmlPrincipal, "token", principal.Token);
                // IsConnectedToServer is written a second time, on the principal element.
                // InitializeNotification reads only the copy on the root element.
                EvbelioCommandHelper.AddAttribute(xmlPrincipal, "is-connected-to-server", IsConnectedToServer);
            }
            return xmlElement;
        }

        /// <summary>
        /// This is the reverse of CreateNotification. Missing Guid attributes on the root and on
        /// the principal fall back to Guid.Empty, and the nullable ids stay null. A missing
        /// is-connected-to-server attribute reads as false.
        /// </summary>
        public void InitializeNotification(XmlNode xmlNotification)
        {
            Address = EvbelioCommandHelper.GetPortalAddressFromNode(xmlNotification, "address");
            InstanceId = EvbelioCommandHelper.GetGuidFromNode(xmlNotification, "instance-id", Guid.Empty);
            SystemId = EvbelioCommandHelper.GetGuidFromNode(xmlNotification, "system-id");
            ParentInstanceId = EvbelioCommandHelper.GetGuidFromNode(xmlNotification, "parent-instance-id");
            IsConnectedToServer = EvbelioCommandHelper.GetBooleanFromNode(xmlNotification, "is-connected-to-server", false);
            var xmlPrincipal = EvbelioCommandHelper.GetChildElementFromNode(xmlNotification, "Principal");
            // Principal is cleared when there is no Principal child, so reusing an instance never
            // keeps the principal of an earlier message. Its token travels as plain attribute
            // text.
            if (xmlPrincipal != null) Principal = new PrincipalInformation
            {
                Name = EvbelioCommandHelper.GetStringFromNode(xmlPrincipal, "name"),
                UserId = EvbelioCommandHelper.GetGuidFromNode(xmlPrincipal, "user-id", Guid.Empty),
                Description = EvbelioCommandHelper.GetStringFromNode(xmlPrincipal, "description"),
                CompanyId = EvbelioCommandHelper.GetGuidFromNode(xmlPrincipal, "company-id", Guid.Empty),
                CompanyName = EvbelioCommandHelper.GetStringFromNode(xmlPrincipal, "company-name"),
                RootCompanyId = EvbelioCommandHelper.GetGuidFromNode(xmlPrincipal, "root-company-id", Guid.Empty),
                RootCompanyName = EvbelioCommandHelper.GetStringFromNode(xmlPrincipal, "root-company-name"),
                Token = EvbelioCommandHelper.GetStringFromNode(xmlPrincipal, "token")
            };
            else Principal = null;
        }

        /// <summary>
        /// Information about the logged in principal.
        /// </summary>
        public class PrincipalInformation
        {
            /// <summary>
            /// Gets or sets the name of the logged in user.
            /// </summary>
            /// <value>The name.</value>
            public string? Name { get; set; }

            /// <summary>
            /// Gets or sets the description.
            /// </summary>
            /// <value>The description.</value>
            public string? Description { get; set; }

            /// <summary>
            /// Gets or sets the user id.
            /// </summary>
            /// <value>The user id.</value>
            public Guid UserId { get; set; }

            /// <summary>
            /// Gets or sets the id of the company the user belongs to.
            /// </summary>
            /// <value>The company id.</value>
            public Guid CompanyId { get; set; }

            /// <summary>
            /// Gets or sets the name of the company the user belongs to.
            /// </summary>
            /// <value>The name of the company.</value>
            public string? CompanyName { get; set; }

            /// <summary>
            /// Gets or sets the id of the root company.
            /// </summary>
            /// <value>The root company id.</value>
            public Guid RootCompanyId { get; set; }

            /// <summary>
            /// Gets or sets the name of the root company.
            /// </summary>
            /// <value>The name of the root company.</value>
            public string? RootCompanyName { get; set; }

            /// <summary>
            /// Gets or sets the token.
            /// </summary>
            /// <value>The token.</value>
            public string? Token { get; set; }
        }
    }
}
