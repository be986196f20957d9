using System;

namespace Welneza.Evbelio.Protocol.Protocol
{
    /// <summary>
    /// Whether a received command was handled, and what to do once its response is sent.
    /// </summary>
    public sealed class CommandResponse
    {
        public static readonly CommandResponse Handled = new CommandResponse(true, null);

        public static readonly CommandResponse Unhandled = new CommandResponse(false, null);

        public CommandResponse(bool isHandled, Action afterResponseSent)
        {
            IsHandled = isHandled;
            AfterResponseSent = afterResponseSent;
        }

        public bool IsHandled { get; }

        public Action AfterResponseSent { get; }
    }
}
