/*
 * Application Insights initializer that stamps each telemetry item with data from the ambient
 * LogContext, when there is one. The operation id and name come from the root of the current
 * operation chain. The parent id comes from the current operation, or for request telemetry from
 * its parent, and the correlation vector comes from the current operation. The context's effective
 * user and properties only fill in values the item does not already have.
 */
using System;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Welneza.Rpc.Logging
{
    public class LogContextTelemetryInitializer : ITelemetryInitializer
    {
        public void Initialize(ITelemetry telemetry)
        {
            var logContext = LogContext.Current;
            if (logContext != null)
            {
                Initialize(telemetry, logContext);
            }
        }

        internal static void Initialize(ITelemetry telemetry, LogContext logContext)
        {
            var logOperation = logContext.CurrentOperation;

            if (logOperation != null)
            {
                var rootOperation = GetRootOperation(logOperation);
                {
                    var operationContext = telemetry.Context.Operation;
                    operationContext.Id = rootOperation.OperationId;
                    operationContext.Name = rootOperation.OperationName;
                    // A request item stands for the current operation itself, so its parent is the
                    // enclosing operation; other items are children of the current operation. A
                    // request at the root gets a null ParentId.
                    var opForParent = telemetry is RequestTelemetry ? logOperation.ParentOperation : logOperation;
                    operationContext.ParentId = GetFullOperationId(opForParent);
                    if (logOperation.CorrelationVector != null)
                    {
                        telemetry.Context.Operation.CorrelationVector = logOperation.CorrelationVector;
                    }
                }
            }

            // A user id already set on the item is kept.
            if (String.IsNullOrEmpty(telemetry.Context.User.Id))
            {
                telemetry.Context.User.Id = logContext.EffectiveUser;
            }

            if (telemetry is ISupportProperties instrumentedTelemetry)
            {
                var telemetryProperties = instrumentedTelemetry.Properties;
                if (telemetryProperties != null)
                {
                    var contextProperties = logContext.GetEffectiveProperties(null, false);
                    if (contextProperties != null)
                    {
                        foreach (var prop in contextProperties)
                        {
                            // Keys already on the item win over context properties.
                            if (!telemetryProperties.ContainsKey(prop.Key))
                            {
                                telemetryProperties.Add(prop);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prefixes the id with "|", and a root operation also gets "._" appended, e.g. "|abc._"
        /// for a root and "|def" for a child.
        /// </summary>
        private static string GetFullOperationId(ILogOperation logOperation)
        {
            if (logOperation == null)
            {
                return null;
            }
            if (logOperation.ParentOperation != null)
            {
                return "|" + logOperation.OperationId;
            }
            return "|" + logOperation.OperationId + "._";
        }

        /// <summary>
        /// Follows ParentOperation links up to the top of the chain.
        /// </summary>
        private static ILogOperation GetRootOperation(ILogOperation logOperation)
        {
            while (logOperation.ParentOperation != null)
            {
                logOperation = logOperation.ParentOperation;
            }

            return logOperation;
        }
    }
}
