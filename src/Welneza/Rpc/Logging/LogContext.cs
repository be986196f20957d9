/*
 * Keeps an ambient, nestable logging scope. Each new context makes itself LogContext.Current
 * through the pluggable Storage, and Dispose puts its parent back, so contexts nest like using
 * blocks. A context uses its parent's level, user, properties, loggers and current operation until
 * it gets its own. At that point EnableCopyOnWrite copies the parent's effective properties and
 * user, once. Trace, Event and Exception first compare the message level with the effective level,
 * then send to each logger whose LogFilter allows it. Operations and dependencies are timed
 * handles that fan out to one handle per logger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Welneza.Rpc.Logging
{
    [Serializable]
    public class LogContext : MarshalByRefObject, ILogContext, IDisposable, IEnumerable<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Used when no context in the chain has a concrete level, e.g. a non-root Inherited
        /// context created while Current was null.
        /// </summary>
        private const LogLevel DefaultRootLogLevel = LogLevel.Warning;

        /// <summary>
        /// Without a debugger attached, DefaultLoggers starts empty, so contexts that never receive
        /// loggers write nowhere unless something is added to this list.
        /// </summary>
        static LogContext()
        {
            DefaultLoggers = new List<ILogger>();
            if (Debugger.IsAttached)
            {
                DefaultLoggers.Add(new Log4NetLogger());
            }
        }

        /// <summary>
        /// Holds Current. Replacing it changes where every later read and write of Current goes.
        /// </summary>
        public static IStorage Storage { get; set; } = new CallContextStorage();

        public LogContext() : this(LogLevel.Inherited) { }
        /// <summary>
        /// These constructors pass null loggers, so the logger list is taken from the parent, or
        /// from DefaultLoggers, on first use.
        /// </summary>
        public LogContext(LogLevel logLevel = LogLevel.Inherited, bool isRootOperation = false) : this((IList<ILogger>)null, logLevel, isRootOperation) { }


        private readonly object _sync = new object();
        private static readonly IDictionary<string, string> _EmptyProperties = new Dictionary<string, string>(0);

        /// <summary>
        /// The value of Current at construction, or null for root contexts. It serves for
        /// inheritance and is restored as Current by Dispose.
        /// </summary>
        private readonly LogContext _parentLogContext; 
        private IList<ILogger> _loggers;

        private LogLevel _logLevel;
        private string _user;
        private IDictionary<string, string> _staticProperties;

        private LogOperation _currentOperation;

        /// <summary>
        /// Becomes true once this context holds its own copy of properties and user. Until then,
        /// property reads are forwarded to the parent.
        /// </summary>
        bool _copied;

        public LogContext(ILogger logger, LogLevel logLevel = LogLevel.Inherited, bool isRootContext = false) 
            : this(new[] { logger }, logLevel, isRootContext)
        {
            _loggers = new[] { logger };
        }

        /// <summary>
        /// Builds a root context from configuration. A DefaultLogLevel of Inherited makes the main
        /// constructor throw.
        /// </summary>
        public LogContext(ILogConfiguration logConfiguration) 
            : this(logConfiguration.Loggers, logConfiguration.DefaultLogLevel, true) { }

        public LogContext(IEnumerable<ILogger> loggers, LogLevel logLevel = LogLevel.Inherited, bool isRootContext = false)
            : this(loggers.ToArray(), logLevel, isRootContext)
        {
        }

        /// <summary>
        /// Creates a scope that copies the properties, user and operation of the given context
        /// while keeping the previous Current as its parent. The parent field points at the given
        /// context only long enough for EnableCopyOnWrite to copy from it, then it is reset.
        /// Dispose therefore restores the context that was current before.
        /// </summary>
        public LogContext(ILogContext parentLogContext) : this((IList<ILogger>)null, LogLevel.Inherited, false)
        {
            var oldParent = Current._parentLogContext;
            _parentLogContext = (parentLogContext as LogContext) ??
                                throw new ArgumentException("Argument is not LogContext", nameof(parentLogContext));
            EnableCopyOnWrite();
            // Takes only the operation held directly by the given context. If it has none,
            // CurrentOperation later falls back through the restored parent instead.
            _currentOperation = _parentLogContext._currentOperation;
            _parentLogContext = oldParent;
        }

        /// <summary>
        /// Every other constructor ends here. A non-root context takes the current ambient context
        /// as its parent, and the new context is Current before the constructor returns.
        /// </summary>
        public LogContext(IList<ILogger> loggers, LogLevel logLevel, bool isRootContext)
        {
            _loggers = loggers;
            if (logLevel == LogLevel.Inherited && isRootContext)
            {
                throw new InvalidOperationException("Cannot use inherited log-level for root contexts.");
            }
            // The parent is set first, so a concrete level copies its properties.
            _parentLogContext = isRootContext ? null : Current;
            LogLevel = logLevel;

            Current = this;
        }

        private bool _isDisposed;
        
        /// <summary>
        /// Runs once, and a second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                Current = _parentLogContext;
            }
        }

        public static IList<ILogger> DefaultLoggers { get; }

        public ILogOperation CurrentOperation
        {
            // Falls back through the parent chain, so a context sees an ancestor's operation until
            // it starts its own.
            get => _currentOperation ?? _parentLogContext?.CurrentOperation;
            // The cast throws InvalidCastException for any ILogOperation other than the private
            // LogOperation.
            set => _currentOperation = (LogOperation)value;
        }

        public LogLevel LogLevel
        {
            get => _logLevel;
            // Setting a concrete level also detaches this context's properties and user from its
            // parent. Setting Inherited only changes the level.
            set
            {
                lock (_sync)
                {
                    if (value != LogLevel.Inherited)
                    {
                        EnableCopyOnWrite();
                    }
                    _logLevel = value;
                }
            }
        }
        
        public bool IsLogLevelEnabled(LogLevel logLevel)
        {
            // An Inherited context takes the level of its parents.
            return EffectiveLevel <= logLevel;
        }

        public bool IsRootContext => _parentLogContext == null;

        public string User
        {
            get => _user;
            // The first user set on a context is stored without copying properties. Replacing an
            // existing user copies first, and setting the same value does nothing.
            set
            {
                lock (_sync)
                {
                    if (_user != value)
                    {
                        if (_user != null)
                        {
                            EnableCopyOnWrite();
                        }
                        _user = value;
                    }
                }
            }
        }

        /// <summary>
        /// Walks up until it finds a concrete level, e.g. Inherited, then Inherited, then Error
        /// gives Error. A chain with no concrete level gives Warning.
        /// </summary>
        internal LogLevel EffectiveLevel => _logLevel != LogLevel.Inherited ? _logLevel : _parentLogContext?.EffectiveLevel ?? DefaultRootLogLevel;
        
        public string EffectiveUser => _user ?? _parentLogContext?.EffectiveUser;

        public static LogContext Current
        {
            get => Storage.Current;
            private set => Storage.Current = value;
        }

        private IList<ILogger> Loggers
        {
            get
            {
                lock (_sync)
                {
                    // Resolved on first use from the parent chain or DefaultLoggers, then cached
                    // in _loggers.
                    return _loggers ?? (_loggers = _parentLogContext?.Loggers ?? DefaultLoggers);
                }
            }
        }
        
        public ILogContext Add(string propertyName, object propertyValue)
        {
            return Add(propertyName, propertyValue?.ToString());
        }

        public ILogContext Add(string propertyName, string propertyValue)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }
            // A null value is ignored; it does not remove an existing entry.
            if (propertyValue != null)
            {
                lock (_sync)
                {
                    // Copying first makes this context's dictionary start as the parent's
                    // effective properties before the new entry is written.
                    EnableCopyOnWrite();
                    if (_staticProperties == null)
                    {
                        _staticProperties = new Dictionary<string, string>();
                    }
                    _staticProperties[propertyName] = propertyValue;
                }
            }
            return this;
        }

        public ILogContext Remove(string propertyName)
        {
            // Only touches this context's own dictionary and does not trigger the copy. A context
            // that has not copied yet has nothing to remove.
            lock (_sync)
            {
                _staticProperties?.Remove(propertyName);
            }
            return this;
        }

        public ILogOperation StartOperation(string operationName)
        {
            return StartOperation(operationName, null);
        }

        /// <summary>
        /// The new operation's parent is whatever operation is current here, possibly an ancestor
        /// context's, and the new one becomes this context's current operation. Every logger is
        /// asked for a handle, with no level or LogFilter check. A logger that returns null simply
        /// gets no handle.
        /// </summary>
        public ILogOperation StartOperation(string operationName, string correlationId)
        {
            var operation = new LogOperation(operationName, this, (LogOperation)CurrentOperation, correlationId);
            foreach (var logger in Loggers)
            {
                var operationLogger = logger.StartOperation(operation);
                if (operationLogger != null)
                {
                    operation.LogOperations.Add(operationLogger);
                }
            }

            return _currentOperation = operation;
        }

        /// <summary>
        /// Dependencies are filtered by each logger's LogFilter but not by the context's level, and
        /// they never become the current operation.
        /// </summary>
        public ILogDependency StartDependency(LogLevel logLevel, string type, string name, string command = null, string instance = null)
        {
            var dependency = new LogDependency(this, type, name, command, instance);
            foreach (var logger in GetFilteredLoggers(logLevel))
            {
                ILoggerOperation operationLogger = logger.StartDependency(dependency);
                if (operationLogger != null)
                {
                    dependency.LogOperations.Add(operationLogger);
                }
            }
            return dependency;
        }

        public void Trace(LogLevel logLevel, string message, IDictionary<string, string> extraProperties = null,
                          bool skipDefaultProperties = false)
        {
            // The level is checked before properties are built, so a suppressed message costs no
            // dictionary merging.
            RunWithLogLevel(logLevel, () =>
            {
                var properties = GetEffectiveProperties(extraProperties, skipDefaultProperties);
                foreach (var logger in GetFilteredLoggers(logLevel))
                {
                    logger.Trace(logLevel, message, properties);
                }
            });
        }

        public void Flush()
        {
            foreach (var logger in Loggers)
            {
                logger.Flush();
            }
        }

        public void Event(LogLevel logLevel, string message, IDictionary<string, string> extraProperties = null,
                          bool skipDefaultProperties = false, IDictionary<string, double> metrics = null)
        {
            RunWithLogLevel(logLevel, () =>
            {
                var properties = GetEffectiveProperties(extraProperties, skipDefaultProperties);
                foreach (var logger in GetFilteredLoggers(logLevel))
                {
                    logger.Event(logLevel, message, properties, metrics);
                }
            });
        }

        public void Exception(LogLevel logLevel, string message, Exception exc,
                              IDictionary<string, string> extraProperties = null, bool skipDefaultProperties = false,
                              IDictionary<string, double> metrics = null)
        {
            RunWithLogLevel(logLevel, () =>
            {
                // Properties that a LogException captured when it was created take precedence. In
                // that case extraProperties and skipDefaultProperties are ignored.
                var properties = (exc as LogException)?.Properties ?? GetEffectiveProperties(extraProperties, skipDefaultProperties);
                foreach (var logger in GetFilteredLoggers(logLevel))
                {
                    logger.Exception(logLevel, message, exc, properties, metrics);
                }
            });
        }

        private void EnableCopyOnWrite()
        {
            if (!_copied)
            {
                // Copies the parent's effective properties, which an uncopied parent takes from
                // its ancestors; a user set here before is kept, else the parent's effective user
                // is taken. Runs at most once.
                _staticProperties = _parentLogContext != null ? new Dictionary<string, string>(_parentLogContext.GetEffectiveProperties(null, false)) : null;
                _user = _user ?? _parentLogContext?.EffectiveUser;
                _copied = true;
            }
        }

        /// <summary>
        /// Same test as IsLogLevelEnabled. With an effective level of Warning, only messages at
        /// Warning or above run the action.
        /// </summary>
        public void RunWithLogLevel(LogLevel logLevel, Action action)
        {
            var effectiveLogLevel = EffectiveLevel;

            if (logLevel >= effectiveLogLevel)
            {
                action();
            }
        }

        private IEnumerable<ILogger> GetFilteredLoggers(LogLevel logLevel)
        {
            // A logger with no LogFilter receives everything. A logger with a filter receives only
            // messages at or above it.
            return Loggers.Where(l => !l.LogFilter.HasValue || l.LogFilter.Value <= logLevel);
        }

        /// <summary>
        /// Checks in order: an uncopied child returns its parent's result. When defaults are
        /// skipped or there are none, it returns extraProperties or a shared empty dictionary. With
        /// no extras, it returns this context's own dictionary. Otherwise it returns a new merge in
        /// which non-null extras override, e.g. {a:1,b:2} with {b:3,c:null} gives {a:1,b:3}.
        /// </summary>
        public IDictionary<string, string> GetEffectiveProperties(IDictionary<string, string> extraProperties,
                                                                  bool skipDefaultProperties)
        {
            if (!_copied && _parentLogContext != null)
            {
                return _parentLogContext.GetEffectiveProperties(extraProperties, skipDefaultProperties);
            }
            if (skipDefaultProperties || _staticProperties == null)
            {
                return extraProperties ?? _EmptyProperties;
            }

            if (extraProperties == null || !extraProperties.Any())
            {
                // This returns the live dictionary, not a copy, so a caller that changes it
                // changes the context.
                return _staticProperties;
            }

            var effective = new Dictionary<string, string>(_staticProperties);
            foreach (var kvp in extraProperties.Where(p => p.Value != null))
            {
                effective[kvp.Key] = kvp.Value;
            }
            return effective;
        }

        IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator()
        {
            return GetEffectiveProperties(null, false).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<string, string>>)this).GetEnumerator();
        }


        /// <summary>
        /// Shared body of operations and dependencies. The stopwatch starts at construction, and
        /// the metrics and properties collected here go to every logger handle when Success or Fail
        /// reports the elapsed time.
        /// </summary>
        private abstract class LogOperationBase : ILogBase
        {
            private readonly LogContext _logContext;
            private IDictionary<string, double> _extraMetrics;
            private IDictionary<string, object> _extraProperties;
            private readonly object _sync = new object();
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

            public IList<ILoggerOperation> LogOperations { get; } = new List<ILoggerOperation>();

            protected LogOperationBase(LogContext logContext)
            {
                _logContext = logContext;
            }

            public ILogContext LogContext => _logContext;

            private bool _isDisposed;

            public virtual void Dispose()
            {
                if (_isDisposed)
                {
                    return;
                }

                // Only handles that implement IDisposable are disposed. Disposing does not report
                // a result.
                ForAll(lo => (lo as IDisposable)?.Dispose());
                _isDisposed = true;
            }

            public void AddMetric(string metric, double value)
            {
                lock (_sync)
                {
                    if (_extraMetrics == null)
                    {
                        _extraMetrics = new Dictionary<string, double>();
                    }
                    // Dictionary.Add throws ArgumentException if the same metric name is added
                    // twice. AddProperty below has the same rule for property names.
                    _extraMetrics.Add(metric, value);
                }
            }

            public void AddProperty(string propertyName, object value)
            {
                lock (_sync)
                {
                    if (_extraProperties == null)
                    {
                        _extraProperties = new Dictionary<string, object>();
                    }
                    _extraProperties.Add(propertyName, value);
                }
            }

            public void Fail(string result = null)
            {
                // A null result becomes "failed" here and "ok" in Success. Each handle receives
                // the live metric and property dictionaries.
                ForAll(lo => lo.Fail(_stopwatch.ElapsedMilliseconds, result ?? "failed", _extraMetrics, _extraProperties));
            }

            public void Success(string result = null)
            {
                ForAll(lo => lo.Success(_stopwatch.ElapsedMilliseconds, result ?? "ok", _extraMetrics, _extraProperties));
            }

            private void ForAll(Action<ILoggerOperation> action)
            {
                foreach (var loggerOperation in LogOperations)
                {
                    action(loggerOperation);
                }
            }
        }

        private class LogOperation : LogOperationBase, ILogOperation
        {
            private readonly LogContext _logContext;
            private readonly LogOperation _parentOperation;
            private int _subOperationCount;

            public LogOperation(string operationName, LogContext logContext, LogOperation parentOperation,
                                string correlationId = null)
                : base(logContext)
            {
                _logContext = logContext;
                _parentOperation = parentOperation;
                // A fresh GUID in base64 with its "==" padding trimmed, giving 22 characters.
                OperationId = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=');
                OperationName = operationName;
                // An explicit correlation id wins. Otherwise the parent's vector is extended with
                // a sequence number, or, at the root, a new random id is made the same way as
                // OperationId.
                if (correlationId != null)
                {
                    CorrelationVector = correlationId;
                }
                else
                {
                    if (parentOperation != null)
                    {
                        CorrelationVector = parentOperation.RequestSubCorrelationVector();
                    }
                    else
                    {
                        CorrelationVector = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=');
                    }
                }
            }

            public string OperationId { get; }
            public string OperationName { get; }
            public string CorrelationVector { get; }
            
            public string RequestSubCorrelationVector()
            {
                // Interlocked keeps the numbers unique when children are created concurrently.
                // Children of "X" get "X.1" and "X.2", and a child of "X.1" gets "X.1.1".
                return $"{CorrelationVector}.{Interlocked.Increment(ref _subOperationCount)}";
            }

            public ILogOperation ParentOperation => _parentOperation;

            private bool _isDisposed;

            public override void Dispose()
            {
                if (_isDisposed)
                {
                    return;
                }
                base.Dispose();
                // After the logger handles are disposed, the parent operation becomes the creating
                // context's current operation again, so later operations nest under it.
                _logContext._currentOperation = _parentOperation;
                _isDisposed = true;
            }
        }

        private class LogDependency : LogOperationBase, ILogDependency
        {
            public LogDependency(LogContext logContext, string type, string name, string command, string instance)
                : base(logContext)
            {
                Type = type;
                Name = name;
                Command = command;
                Instance = instance;
            }

            public string Type { get; }
            public string Name { get; }
            public string Command { get; }
            public string Instance { get; }
        }
    }
}
