using System;

namespace Welneza.Evbelio.Protocol.Commands
{
    /// <summary>
    /// A command that ended with another result than "ok".
    /// </summary>
    public class EvbelioCommandException : Exception
    {
        public EvbelioCommandException(BasePortalCommand command, string resultCode, Exception inner)
            : base($"Command '{command?.GetType().Name}' failed with result '{resultCode}'.", inner)
        {
            Command = command;
            ResultCode = resultCode;
        }

        public BasePortalCommand Command { get; }

        public string ResultCode { get; }
    }
}
