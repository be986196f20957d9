/*
 * Front end for writing logs. It carries a settable level and user, plus named string properties
 * that are added and removed per context. It writes traces, events and exceptions, each with
 * optional extra properties, optional metrics where the method takes them, and a switch to leave
 * out the default properties. It also starts operations and dependencies, returning ILogOperation
 * and ILogDependency objects, and flushes.
 */
using System;
using System.Collections.Generic;

namespace Welneza.Rpc.Logging
{
    public interface ILogContext:
        IDisposable
    {
        LogLevel LogLevel { get; set; }
        bool IsLogLevelEnabled(LogLevel logLevel);
        string User { get; set; }

        /// <summary>
        /// Add and Remove return an ILogContext, so several property changes can be chained in one
        /// expression.
        /// </summary>
        ILogContext Add(string propertyName, string propertyValue);
        ILogContext Remove(string propertyName);

        /// <summary>
        /// extraProperties and metrics default to null and skipDefaultProperties defaults to false,
        /// so a caller may pass only a level and a message.
        /// </summary>
        void Trace(
            LogLevel logLevel,
            string message,
            IDictionary<string, string> extraProperties = null,
            bool skipDefaultProperties = false);

        void Event(
            LogLevel logLevel,
            string message,
            IDictionary<string, string> extraProperties = null,
            bool skipDefaultProperties = false,
            IDictionary<string, double> metrics = null);

        void Exception(
            LogLevel logLevel,
            string message,
            Exception exc,
            IDictionary<string, string> extraProperties = null,
            bool skipDefaultProperties = false,
            IDictionary<string, double> metrics = null);

        ILogOperation StartOperation(string operationName);
        ILogDependency StartDependency(LogLevel logLevel, string type, string name, string command = null, string instance = null);

        void Flush();
    }
}
