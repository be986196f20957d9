/*
 * Sends the credentials given at construction, either a user name, password and optional
 * authenticator code or a login token, as an "Authorize" request, adding only the values that are
 * set. On success, ProcessResponse copies the returned token, user, company, expiration, culture
 * and group/role details into the read-only properties and resets the lockout fields. On failure,
 * ProcessErrorResponse records the reason and lockout data before the base error path runs. The
 * base class drives the order: CreateCommandAsync builds the request, then one of the two response
 * methods runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using Welneza.Evbelio.Common;
using Welneza.Evbelio.Protocol.Protocol;

namespace Welneza.Evbelio.Protocol.Commands
{
    public class AuthorizeCommand : BasePortalCommand
    {
        /// <summary>
        /// The token constructor sends this as the user name, with the token carried in the
        /// password attribute.
        /// </summary>
        public const string EvbelioTokenUsername = "tokenuser@portal.example";
        public const string EvbelioTokenPrefix = "rimotetoken-";
        /// <summary>
        /// Only written into the request; no property exposes it.
        /// </summary>
        private readonly string _password;
        private readonly string _authenticatorCode;

        /// <summary>
        /// Set by the constructor for the request, then replaced by the user name that a successful
        /// response returns.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Settable after construction; a value is sent only if it is set before the request is
        /// built, and null leaves the attribute out.
        /// </summary>
        public Guid? SystemId { get; set; }
        public TimeSpan? TokenExpiration { get; set; }

        /// <summary>
        /// Guid.Empty when a successful response carries no user-id; the same holds for CompanyId.
        /// </summary>
        public Guid UserId { get; private set; }
        public string UserDescription { get; private set; }
        public string TelegramId { get; private set; }
        public DateTime? ExpirationUtc { get; private set; }
        public string Culture { get; private set; }
        public string CompanyName { get; private set; }
        public Guid CompanyId { get; private set; }
        public string Token { get; private set; }
        public IReadOnlyList<GroupInfo> Groups { get; private set; }

        public LogonResult Result { get; private set; }
        public int FailedLoginAttempts { get; private set; }
        public DateTime? UnlockUtc { get; private set; }

        /// <summary>
        /// Leaves user name, password and code null, so the request carries only system-id and
        /// token-expiration if those are set.
        /// </summary>
        public AuthorizeCommand()
        {
        }

        public AuthorizeCommand(string userName, string password, string authenticatorCode = null)
        {
            UserName = userName;
            _password = password;
            _authenticatorCode = authenticatorCode;
        }

        /// <summary>
        /// No authenticator code is sent with a token.
        /// </summary>
        public AuthorizeCommand(string token)
        {
            UserName = EvbelioTokenUsername;
            _password = token;
        }

        /// <summary>
        /// Each attribute is added only for a non-null value. For example, new
        /// AuthorizeCommand(token) with SystemId set yields user-name, password and system-id, and
        /// no authenticator-code or token-expiration.
        /// </summary>
        protected override Task<XmlElement> GetCommandXmlAsync(EvbelioConnection evbelioConnection, EvbelioAddress destination)
        {
            var xmlCommand = EvbelioCommandHelper.CreateCommand("Authorize", "Auth", false);

            if (UserName != null)
            {
                EvbelioCommandHelper.AddAttribute(xmlCommand, "user-name", UserName);
            }

            if (_password != null)
            {
                EvbelioCommandHelper.AddAttribute(xmlCommand, "password", _password);
            }

            if (_authenticatorCode != null)
            {
                EvbelioCommandHelper.AddAttribute(xmlCommand, "authenticator-code", _authenticatorCode);
            }

            if (SystemId != null)
            {
                EvbelioCommandHelper.AddAttribute(xmlCommand, "system-id", SystemId.Value);
            }

            if (TokenExpiration != null)
            {
                EvbelioCommandHelper.AddAttribute(xmlCommand, "token-expiration", TokenExpiration.Value);
            }

            return Task.FromResult(xmlCommand);
        }

        protected override void ProcessResponse(BaseEvbelioConnection evbelioConnection, EvbelioAddress source, XmlNode xmlResponse)
        {
            Token = EvbelioCommandHelper.GetStringFromNode(xmlResponse, "token");
            UserId = EvbelioCommandHelper.GetGuidFromNode(xmlResponse, "user-id") ?? Guid.Empty;
            // Replaces the user name that was sent with the one the server returns.
            UserName = EvbelioCommandHelper.GetStringFromNode(xmlResponse, "user-name");
            UserDescription = EvbelioCommandHelper.GetStringFromNode(xmlResponse, "user-description");
            TelegramId = EvbelioCommandHelper.GetStringFromNode(xmlResponse, "telegram-id");
            CompanyId = EvbelioCommandHelper.GetGuidFromNode(xmlResponse, "company-id") ?? Guid.Empty;
            CompanyName = EvbelioCommandHelper.GetStringFromNode(xmlResponse, "company-name");
            ExpirationUtc = EvbelioCommandHelper.GetDateTimeFromNode(xmlResponse, "expiration", XmlDateTimeSerializationMode.Utc);
            Culture = EvbelioCommandHelper.GetStringFromNode(xmlResponse, "culture");

            // One GroupInfo per group element, in document order, each holding its role elements;
            // a group with no role elements gets an empty role list.
            var groups = new List<GroupInfo>();

            foreach (XmlNode groupNode in EvbelioCommandHelper.GetChildElementsFromNode(xmlResponse, "group"))
            {
                var groupName = EvbelioCommandHelper.GetStringFromNode(groupNode, "name");
                var roles = new List<RoleInfo>();

                foreach (XmlNode roleNode in EvbelioCommandHelper.GetChildElementsFromNode(groupNode, "role"))
                {
                    var roleName = EvbelioCommandHelper.GetStringFromNode(roleNode, "name");
                    roles.Add(new RoleInfo(roleName));
                }

                groups.Add(new GroupInfo(groupName, roles));
            }

            Groups = groups;

            // Resets the lockout fields so values from an earlier error response on this instance
            // do not remain next to a successful result.
            Result = LogonResult.Success;
            FailedLoginAttempts = 0;
            UnlockUtc = null;
        }

        /// <summary>
        /// Fills the lockout details before the base call, which still returns false, so the caller
        /// gets a EvbelioCommandException while these properties hold the reason. A missing reason
        /// gives LogonResult.Unknown and missing failed-attempts gives 0.
        /// </summary>
        protected override bool ProcessErrorResponse(BaseEvbelioConnection evbelioConnection, EvbelioAddress source, XmlNode xmlResponse, string resultCode)
        {
            Result = EvbelioCommandHelper.GetEnumFromNode(xmlResponse, "reason", LogonResult.Unknown);
            FailedLoginAttempts = EvbelioCommandHelper.GetIntegerFromNode(xmlResponse, "failed-attempts", 0);
            UnlockUtc = EvbelioCommandHelper.GetDateTimeFromNode(xmlResponse, "unlock", XmlDateTimeSerializationMode.Utc);
            return base.ProcessErrorResponse(evbelioConnection, source, xmlResponse, resultCode);
        }
    }
}
