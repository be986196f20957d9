/*
 * Central user-facing strings for unhandled exceptions and for service console output.
 */
namespace Welneza.Rpc.Global
{
    public static class Messages
    {
        public const string UnhandledExceptionShutdownMessage = "Unhandled exception caught. Server will shutdown...";
        public const string UnhandledExceptionContinueMessage = "Unhandled exception caught. Server will continue to run...";
        /// <summary>
        /// Gets the unhandled exception message.
        /// </summary>
        /// <param name="isTerminating">if set to <c>true</c> [is terminating].</param>
        /// <returns>Unhandled exception</returns>
        public static string GetUnhandledExceptionMessage(bool isTerminating)
        {
            // A terminating exception picks the shutdown text; otherwise the continue-running text
            // is used.
            if (isTerminating)
                return UnhandledExceptionShutdownMessage;
            return UnhandledExceptionContinueMessage;
        }

        /// <summary>
        /// Texts for the service console host. SwitchedWorkingDirectory reads as a prefix that
        /// needs a path appended, and ServiceIsRunning tells the user that RETURN ends the service.
        /// </summary>
        public static class Service
        {
            public const string SwitchedWorkingDirectory = "Switched working directory to";
            public const string Startup = "Startup";

            public const string UnableToRegister = "Unable to register service(see logfile for more details).";

            public const string ServiceIsRunning = "Service is running... Press a RETURN to terminate.";
            public const string ServiceIsStopping = "Service is stopping...";
        }
    }
}
