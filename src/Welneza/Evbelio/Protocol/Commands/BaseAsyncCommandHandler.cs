/*
 * Base for handlers of incoming commands. HandleXmlCommandAsync stores the connection and source
 * for the derived class, opens a log context under the caller's current one, and delegates to
 * HandleCommandAsync. A false result or an exception clears the stored connection and source. A
 * handled command returns a response that, when ResponseSent has subscribers, carries a callback
 * to raise that event later.
 */
using System;
using System.Threading.Tasks;
using System.Xml;
using Welneza.Common.Utility;
using Welneza.Evbelio.Protocol.Protocol;
using Welneza.Evbelio.Protocol.ProtocolHandlers;
using Welneza.Rpc.Logging;

namespace Welneza.Evbelio.Protocol.Commands
{
    public abstract class BaseAsyncCommandHandler : DisposableBase, IProtocolCommandHandler
    {
        /// <summary>
        /// Error marks "no command in progress" and is restored whenever a command is not handled
        /// or throws.
        /// </summary>
        private EvbelioAddress _source = EvbelioAddress.Error;
        private EvbelioConnection _activeConnection;
        private ILogContext _logContext;

        protected EvbelioConnection ActiveConnection => _activeConnection;
        protected EvbelioAddress Source => _source;

        public event EventHandler ResponseSent;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _logContext?.Dispose();
            }
        }

        /// <summary>
        /// Its parent is the context set by the latest HandleXmlCommandAsync, so this is meaningful
        /// only after that call has started.
        /// </summary>
        protected ILogContext CreateLogContext()
        {
            return new LogContext(_logContext);
        }

        public async Task<CommandResponse> HandleXmlCommandAsync(
            XmlElement command,
            XmlElement response,
            EvbelioConnection evbelioConnection,
            EvbelioAddress source)
        {
            _activeConnection = evbelioConnection;
            _source = source;
            // Parent for contexts made by CreateLogContext, taken from the context that is current
            // when the command arrives.
            _logContext = new LogContext(LogContext.Current);

            try
            {
                if (!await HandleCommandAsync(
                        command,
                        response,
                        evbelioConnection,
                        source).ConfigureAwait(false))
                {
                    // On the handled path, connection and source stay set after the return, so
                    // ResponseSent handlers can still read them.
                    _activeConnection = null;
                    _source = EvbelioAddress.Error;
                    return CommandResponse.Unhandled;
                }
            }
            catch
            {
                _activeConnection = null;
                _source = EvbelioAddress.Error;
                throw;
            }

            // The subscriber list is copied here, so handlers added after the return are not
            // invoked. With none, the shared Handled response carries no callback.
            var responseSent = ResponseSent;
            return responseSent == null ? CommandResponse.Handled : new CommandResponse(true, () => { responseSent(this, EventArgs.Empty); });
        }

        public abstract Task<bool> HandleCommandAsync(
            XmlElement command,
            XmlElement response,
            EvbelioConnection evbelioConnection,
            EvbelioAddress source);
    }
}
