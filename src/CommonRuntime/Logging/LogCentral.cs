/*
 * The program's central log. Each entry is written through System.Diagnostics.Trace, so the
 * listeners of the program's configuration decide where it lands.
 */
using System;
using System.Diagnostics;

namespace VelneLio.CommonRuntime.Logging
{
    public sealed class LogCentral
    {
        public static LogCentral Current { get; } = new LogCentral();

        /// <summary>
        /// Raised before an entry is written; a handler may set MoreInformationMessage, which is
        /// appended to the entry.
        /// </summary>
        public event EventHandler<LogCentralRequestMoreInformationEventArgs> RequestMoreInformation;

        /// <summary>
        /// Raised after an entry is written, with its type.
        /// </summary>
        public event EventHandler<LogCentralLogEventArgs> Log;

        public void LogInfo(string message)
        {
            Trace.TraceInformation(addMoreInformation(LogType.Info, message));
            Log?.Invoke(this, new LogCentralLogEventArgs(LogType.Info));
        }

        /// <summary>
        /// The entry holds the message and, after a line break, the exception's full text.
        /// </summary>
        public void LogError(string message, Exception exception)
        {
            string text = exception == null ? message : message + Environment.NewLine + exception;
            Trace.TraceError(addMoreInformation(LogType.Error, text));
            Log?.Invoke(this, new LogCentralLogEventArgs(LogType.Error));
        }

        private string addMoreInformation(LogType type, string text)
        {
            var e = new LogCentralRequestMoreInformationEventArgs(type);
            RequestMoreInformation?.Invoke(this, e);
            return e.MoreInformationMessage == null ? text : text + Environment.NewLine + e.MoreInformationMessage;
        }
    }
}
