/*
 * Outcome of a logon attempt, which XML serialization reads and writes under the lowercase
 * hyphenated XmlEnum names.
 */
using System.Xml.Serialization;

namespace Welneza.Evbelio.Common
{
  public enum LogonResult
  {
    /// <summary>
    /// The XmlEnum string, not the member name, is the serialized text, so renaming a member keeps
    /// documents readable, but changing a string breaks existing ones.
    /// </summary>
    [XmlEnum("unknown")]
    Unknown,

    [XmlEnum("success")]
    Success,

    [XmlEnum("unknown-user")]
    UnknownUser,

    [XmlEnum("incorrect-password")]
    IncorrectPassword,

    [XmlEnum("invalid-token")]
    InvalidToken,

    [XmlEnum("token-expired")]
    TokenExpired,

    [XmlEnum("account-disabled")]
    AccountDisabled,

    [XmlEnum("account-locked")]
    AccountLocked,

    [XmlEnum("require-authenticator-code")]
    RequireAuthenticatorCode,

    [XmlEnum("require-authenticator-registration")]
    RequireAuthenticatorRegistration,

    [XmlEnum("invalid-authenticator-code")]
    InvalidAuthenticatorCode,

    [XmlEnum("invalid-credentials")]
    InvalidCredentials
  }
}
