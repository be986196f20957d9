/*
 * Attaches WCF message inspectors that log incoming and outgoing calls and carry a correlation
 * vector between processes in a custom header. Server-side code adds a dispatch inspector that
 * opens a log operation per request and closes it with the reply's outcome. It also adds a
 * callback client inspector that only stamps the header. Client-side code adds a client inspector
 * that records each outgoing call as a dependency, plus a dispatch inspector for incoming
 * callbacks. Every inspector builds its own set of excluded "Interface/Method" actions in its
 * constructor from methods marked ExcludeLoggingAttribute, and compares it with the shortened
 * action that GetAction derives from each message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;

namespace Welneza.Rpc.Logging;

/// <summary>
/// Works as a service behavior, applied to every channel dispatcher of a host, or as an endpoint
/// behavior, applied to a single endpoint on either the service or the client side.
/// </summary>
public class WcfLoggingBehavior : IServiceBehavior, IEndpointBehavior
{
    /// <summary>
    /// Outgoing inspectors write a header under this name and namespace, and incoming inspectors
    /// look up the same pair, so both ends must agree on it for the vector to be picked up.
    /// </summary>
    public const string CorrelationVectorHeaderName = "OperationId";
    public const string LoggingHeaderNamespace = "urn://welneza.wcf.logging";
    /// <summary>
    /// Actions containing this text are not logged: the client inspectors test the shortened
    /// action, and the server dispatch inspector tests the raw Action header.
    /// </summary>
    public const string ProbeUrlString = "docs.oasis-open.org";

    private readonly Func<ILogContext> _logContextFactory;

    /// <summary>
    /// Copied into each client inspector at the moment a behavior method builds it, so a change
    /// made after the behavior is applied does not reach inspectors that already exist.
    /// </summary>
    public LogLevel DependencyLogLevel { get; set; } = Logging.LogLevel.Information;

    public WcfLoggingBehavior(Func<ILogContext> logContextFactory)
    {
        _logContextFactory = logContextFactory;
    }

    public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
    {
    }

    public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
        System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
    {
    }

    /// <summary>
    /// An ErrorHandler is inserted at index 0 only when the dispatcher has none of that type yet,
    /// but inspectors are appended on every call, so applying this twice doubles them.
    /// </summary>
    public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
    {
        foreach (var channelDispatcher in serviceHostBase.ChannelDispatchers.OfType<ChannelDispatcher>())
        {
            var eh = channelDispatcher.ErrorHandlers.OfType<ErrorHandler>().FirstOrDefault();
            if (eh == null)
            {
                eh = new ErrorHandler();
                channelDispatcher.ErrorHandlers.Insert(0, eh);
            }
            foreach (var endpointDispatcher in channelDispatcher.Endpoints)
            {
                endpointDispatcher.DispatchRuntime.MessageInspectors.Add(
                    new LoggingServerDispatchMessageInspector(serviceDescription, _logContextFactory));
                endpointDispatcher.DispatchRuntime.CallbackClientRuntime.MessageInspectors.Add(
                    new LoggingServerCallbackClientMessageInspector(serviceDescription));
            }
        }
    }

    /// <summary>
    /// The IEndpointBehavior members follow; Validate and AddBindingParameters do nothing, like
    /// their service counterparts above.
    /// </summary>
    public void Validate(ServiceEndpoint endpoint)
    {
    }

    public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
    {
    }

    public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
    {
        endpointDispatcher.DispatchRuntime.MessageInspectors.Add(
            new LoggingServerDispatchMessageInspector(endpoint, _logContextFactory));
        // Unlike the service-level path, callbacks sent from this endpoint are tracked as full
        // dependencies, with exclusions read from the callback contract.
        endpointDispatcher.DispatchRuntime.CallbackClientRuntime.MessageInspectors.Add(
            new LoggingClientMessageInspector(endpoint, endpoint.Contract.CallbackContractType) { LogLevel = DependencyLogLevel });
    }

    public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
    {
        clientRuntime.MessageInspectors.Add(new LoggingClientMessageInspector(endpoint) { LogLevel = DependencyLogLevel });
        clientRuntime.CallbackDispatchRuntime.MessageInspectors.Add(
            new LoggingClientCallbackDispatchMessageInspector(endpoint, _logContextFactory));
    }

    /// <summary>
    /// Returns null when the headers are null, when MessageId is not GUID-based, or when it is the
    /// empty GUID. A GUID's 16 bytes become 24 Base64 characters ending in "==", and trimming those
    /// leaves a 22-character id.
    /// </summary>
    private static string GetCallIdFromHeaders(MessageHeaders requestHeaders)
    {
        return requestHeaders?.MessageId != null && requestHeaders.MessageId.TryGetGuid(out var messageGuid) &&
            messageGuid != Guid.Empty
            ? Convert.ToBase64String(messageGuid.ToByteArray()).TrimEnd('=')
            : null;
    }

    /// <summary>
    /// Excluded keys use the interface's short Name without its namespace, e.g.
    /// IOrderEvents.PublishAsync becomes "IOrder/Publish". That matches the shortened action for
    /// both the event interface and its async form. Only methods declared on the given type are
    /// seen; callers pass base interfaces themselves.
    /// </summary>
    private static void AddExcludedMethods(ISet<string> excludedActions, Type wcfInterface)
    {
        foreach (var method in wcfInterface.GetMethods().Where(m => m.GetCustomAttributes(typeof(ExcludeLoggingAttribute), true).Any()))
        {
            var actionInterfaceName = wcfInterface.Name;
            if (actionInterfaceName.EndsWith("Events", StringComparison.CurrentCultureIgnoreCase))
                actionInterfaceName = actionInterfaceName.Substring(0, actionInterfaceName.Length - 6);
            var actionMethodName = method.Name;
            if (actionMethodName.EndsWith("Async", StringComparison.CurrentCultureIgnoreCase))
                actionMethodName = actionMethodName.Substring(0, actionMethodName.Length - 5);
            excludedActions.Add(actionInterfaceName + "/" + actionMethodName);
        }
    }

    /// <summary>
    /// Removes everything from "urn:" through the next slash and keeps any text before it, so
    /// "urn:Welneza.Rpc/IOrder/Publish" becomes "IOrder/Publish". Without an Action header, the
    /// path of To is used, and that can be null.
    /// </summary>
    private static string GetAction(Message message)
    {
        var actionString = message.Headers.Action;
        if (actionString != null)
        {
            var urnIndex = actionString.IndexOf("urn:", StringComparison.InvariantCulture);
            // An action without "urn:" is returned unchanged, so it can only match an exclusion
            // key when it already has the "Interface/Method" form.
            if (urnIndex >= 0)
            {
                var slashIndex = actionString.IndexOf("/", urnIndex, StringComparison.InvariantCulture);
                if (slashIndex >= 0)
                    actionString = actionString.Remove(urnIndex, slashIndex - urnIndex + 1);
            }
            return actionString;
        }
        else
            return message.Headers.To?.AbsolutePath;
    }

    /// <summary>
    /// Client-side inspector that records each outgoing request as a "WCF" dependency and completes
    /// it from the reply or from the channel closing or faulting.
    /// </summary>
    private class LoggingClientMessageInspector : IClientMessageInspector
    {
        private readonly HashSet<string> _excludedActions = new HashSet<string>();
        public LogLevel LogLevel { get; set; } = Logging.LogLevel.Information;

        public LoggingClientMessageInspector(ServiceEndpoint endpoint, Type contractType = null)
        {
            // Callbacks pass the callback contract, whose methods they send.
            contractType = contractType ?? endpoint.Contract.ContractType;
            // The contract and every interface it inherits are scanned, because GetInterfaces on
            // an interface lists its base interfaces.
            AddExcludedMethods(_excludedActions, contractType);
            foreach (var @interface in contractType.GetInterfaces())
                AddExcludedMethods(_excludedActions, @interface);
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            var action = GetAction(request);
            if (action.Contains(ProbeUrlString) || _excludedActions.Contains(action))
                return null;
            // A fresh LogContext is created here rather than taken from the factory; its
            // CurrentOperation is what links this call to the caller's operation.
            var logContext = new LogContext();
            var currentOperation = logContext.CurrentOperation;
            if (currentOperation != null)
                request.Headers.Add(MessageHeader.CreateHeader(CorrelationVectorHeaderName, LoggingHeaderNamespace,
                    currentOperation.RequestSubCorrelationVector()));
            var logDependency = logContext.StartDependency(LogLevel, "WCF", action);
            var callId = GetCallIdFromHeaders(request.Headers);
            if (callId != null)
                logDependency.AddProperty("CallId", callId);
            // The returned CallInfo comes back to AfterReceiveReply as correlationState, and the
            // channel event handlers capture it, so the context and dependency stay open until one
            // of them completes it.
            var callInfo = new CallInfo { LogContext = logContext, LogDependency = logDependency };
            // If the channel closes or faults before a reply arrives, these handlers record a
            // failure with a result code naming the event, so the dependency is still finished.
            channel.Faulted += Faulted;
            channel.Closed += Closed;
            callInfo.DisposeAction = () =>
            {
                channel.Faulted -= Faulted;
                channel.Closed -= Closed;
            };
            logContext.Trace(Logging.LogLevel.Verbose, "Outgoing call '" + action + "' started.");
            return callInfo;

            // Local functions are used so the same delegate instances can be removed again in
            // DisposeAction.
            void Closed(object sender, EventArgs e) => callInfo.Fail("channel-closed");

            void Faulted(object sender, EventArgs e) => callInfo.Fail("channel-faulted");
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            // A null correlation state means BeforeSendRequest skipped the call, so there is
            // nothing to finish.
            if (!(correlationState is CallInfo callInfo))
                return;
            if (reply == null)
            {
                // A null reply is counted as success with the code "no-result"; a fault message is
                // a failure with no result code.
                callInfo.Success("no-result");
                return;
            }
            if (!reply.IsFault)
            {
                callInfo.Success();
                return;
            }
            callInfo.Fail();
        }

        private class CallInfo
        {
            /// <summary>
            /// The first Complete raises this counter from 0 to 1 and does the work. A later reply,
            /// close or fault gets 2 or more and returns, so the dependency is ended and disposed
            /// only once.
            /// </summary>
            private int _completed;
            public ILogContext LogContext { get; set; }
            public ILogDependency LogDependency { get; set; }
            public Action DisposeAction { get; set; }

            public void Success(string resultCode = null)
            {
                Complete(() => LogDependency.Success(resultCode));
            }

            public void Fail(string resultCode = null)
            {
                Complete(() => LogDependency.Fail(resultCode));
            }

            private void Complete(Action action)
            {
                if (Interlocked.Increment(ref _completed) != 1)
                    return;
                // Order matters: the result is recorded before the dependency and then the context
                // are disposed, and the channel handlers are detached last.
                action();
                LogDependency.Dispose();
                LogContext.Dispose();
                DisposeAction?.Invoke();
            }
        }
    }

    /// <summary>
    /// Client-side inspector for callbacks arriving from the service; it opens a "WCF-callback:"
    /// operation, using the vector the sender put in the header as parent.
    /// </summary>
    private class LoggingClientCallbackDispatchMessageInspector : IDispatchMessageInspector
    {
        private readonly Func<ILogContext> _logContextFactory;
        private readonly HashSet<string> _excludedActions = new HashSet<string>();

        public LoggingClientCallbackDispatchMessageInspector(ServiceEndpoint endpoint,
            Func<ILogContext> logContextFactory)
        {
            _logContextFactory = logContextFactory;
            // The callback contract is read from the ServiceContractAttribute on the endpoint's
            // contract; when there is none, no callback actions are excluded.
            var callbackInterfaceType = endpoint.Contract.ContractType
                .GetCustomAttribute<ServiceContractAttribute>(true)
                ?.CallbackContract;
            if (callbackInterfaceType != null)
                AddExcludedMethods(_excludedActions, callbackInterfaceType);
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            var action = GetAction(request);
            var headerNumber = request.Headers.FindHeader(CorrelationVectorHeaderName, LoggingHeaderNamespace);
            var vectorFromHeader = headerNumber >= 0
                ? request.Headers.GetHeader<string>(headerNumber)
                : null;
            // The factory must return a LogContext, since anything else fails this cast with an
            // InvalidCastException.
            var logContext = (LogContext)_logContextFactory();
            // A CallInfo is returned even for excluded actions so that BeforeSendReply still
            // disposes the context; LogOperation then stays null.
            var callInfo = new CallInfo { LogContext = logContext };
            if (!_excludedActions.Contains(action))
            {
                callInfo.LogOperation = logContext.StartOperation("WCF-callback:" + action, vectorFromHeader);
                var callId = GetCallIdFromHeaders(request.Headers);
                if (callId != null)
                    callInfo.LogOperation.AddProperty("CallId", callId);
                logContext.Trace(LogLevel.Verbose, "Callback '" + action + "' started.");
            }
            return callInfo;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (!(correlationState is CallInfo callInfo))
                return;
            if (callInfo.LogOperation != null)
            {
                callInfo.LogOperation.Success();
                callInfo.LogOperation.Dispose();
            }
            callInfo.LogContext.Dispose();
        }

        private class CallInfo
        {
            public ILogContext LogContext { get; set; }
            public ILogOperation LogOperation { get; set; }
        }
    }

    /// <summary>
    /// Server-side inspector that opens one "WCF:" log operation per incoming request and ends it
    /// with the reply's outcome.
    /// </summary>
    private class LoggingServerDispatchMessageInspector : IDispatchMessageInspector
    {
        private readonly Func<ILogContext> _logContextFactory;
        private readonly HashSet<string> _excludedActions = new HashSet<string>();

        public LoggingServerDispatchMessageInspector(ServiceDescription serviceDescription,
            Func<ILogContext> logContextFactory)
        {
            _logContextFactory = logContextFactory;
            // At service level every interface the service type implements is scanned, not only
            // the endpoint contracts.
            foreach (var @interface in serviceDescription.ServiceType.GetInterfaces())
                AddExcludedMethods(_excludedActions, @interface);
        }

        public LoggingServerDispatchMessageInspector(ServiceEndpoint endpoint, Func<ILogContext> logContextFactory)
        {
            _logContextFactory = logContextFactory;
            // At endpoint level only the contract type itself is scanned, not the interfaces it
            // inherits.
            AddExcludedMethods(_excludedActions, endpoint.Contract.ContractType);
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // Requests whose To address ends in a "mex" segment get a null state, so nothing is
            // logged and BeforeSendReply returns at once.
            if (request.Headers.To.Segments.LastOrDefault() == "mex")
                return null;
            var action = GetAction(request);
            var logContext = (LogContext)_logContextFactory();
            var headerNumber = request.Headers.FindHeader(CorrelationVectorHeaderName, LoggingHeaderNamespace);
            var vectorFromHeader = headerNumber >= 0 ? request.Headers.GetHeader<string>(headerNumber) : null;
            var callInfo = new CallInfo { LogContext = logContext };
            // The probe check reads the raw Action header, when there is one, while the exclusion
            // check uses the shortened action.
            if (request.Headers.Action?.Contains(ProbeUrlString) != true && !_excludedActions.Contains(action))
            {
                // vectorFromHeader is null when the caller sent no correlation header.
                callInfo.LogOperation = logContext.StartOperation("WCF:" + action, vectorFromHeader);
                var callId = GetCallIdFromHeaders(request.Headers);
                if (callId != null)
                    callInfo.LogOperation.AddProperty("CallId", callId);
                logContext.Trace(Logging.LogLevel.Verbose, "Incoming call '" + action + "' started.");
            }
            return callInfo;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (!(correlationState is CallInfo callInfo))
                return;
            var logOperation = callInfo.LogOperation;
            if (logOperation != null)
            {
                // Outcomes: null reply is success with "no-result", a normal reply is success, and
                // a fault is a failure; the context is disposed in every case.
                if (reply == null)
                    logOperation.Success("no-result");
                else if (!reply.IsFault)
                    logOperation.Success();
                else
                    logOperation.Fail();
                callInfo.LogOperation.Dispose();
            }
            callInfo.LogContext.Dispose();
        }

        private class CallInfo
        {
            public ILogContext LogContext { get; set; }
            public ILogOperation LogOperation { get; set; }
        }
    }

    /// <summary>
    /// Server-side inspector for callbacks sent to clients; it only adds the correlation header and
    /// a trace line, and records no dependency.
    /// </summary>
    private class LoggingServerCallbackClientMessageInspector : IClientMessageInspector
    {
        private readonly HashSet<string> _excludedActions = new HashSet<string>();

        public LoggingServerCallbackClientMessageInspector(ServiceDescription serviceDescription)
        {
            // Callback contracts are found through the ServiceContractAttribute of each interface
            // the service type implements.
            foreach (var interfaceType in serviceDescription.ServiceType.GetInterfaces())
            {
                var callbackType = interfaceType
                    .GetCustomAttribute<ServiceContractAttribute>(true)
                    ?.CallbackContract;
                if (callbackType != null)
                    AddExcludedMethods(_excludedActions, callbackType);
            }
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            var action = GetAction(request);
            if (action.Contains(ProbeUrlString) || _excludedActions.Contains(action))
                return null;
            // The context lives only while the header is added, and returning null means
            // AfterReceiveReply gets nothing to complete.
            using (var logContext = new LogContext())
            {
                var currentOperation = logContext.CurrentOperation;
                if (currentOperation != null)
                    request.Headers.Add(MessageHeader.CreateHeader(CorrelationVectorHeaderName, LoggingHeaderNamespace,
                        currentOperation.RequestSubCorrelationVector()));
                logContext.Trace(LogLevel.Verbose, "Outgoing callback '" + action + "'.");
                return null; //No tracking of callback result
            }
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            //No tracking of callback result
        }
    }

    /// <summary>
    /// Logs exceptions thrown by operations, together with the call id, into the ambient log
    /// context; it leaves the fault message as it is.
    /// </summary>
    private class ErrorHandler : IErrorHandler
    {
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var logContext = LogContext.Current;
            // Without an ambient LogContext nothing is logged.
            if (logContext == null)
                return;
            var headers = OperationContext.Current?.RequestContext?.RequestMessage?.Headers;
            LogProps logProps = null;
            var callId = GetCallIdFromHeaders(headers);
            if (callId != null)
                logProps = new LogProps("CallId", callId);
            logContext.Exception(Logging.LogLevel.Error, "WCF call threw an exception.", error, logProps);
        }

        public bool HandleError(Exception error)
        {
            // Returning false reports the error as not handled, so WCF keeps its default error
            // handling and this class only adds the log entry.
            return false;
        }
    }
}
