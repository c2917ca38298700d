/*
 * Base class for buffered loggers. Every LogError, LogInfo and LogSuccess overload becomes one
 * call to the abstract AppendLine, with a level, a header and the message parts. Overloads that
 * take a single message use the default header "Message"; the keyed overloads use their first
 * argument as the header. The public Log builder is the buffer that a subclass fills and writes.
 */
using System.Text;

namespace Fendalia.Nop.Utils.Logging
{
    public abstract class Logger
    {
        protected Logger()
        {
            _defaultHeader = "Message";
        }
        private string _defaultHeader { get; set; }
        public StringBuilder Log { get; set; } = new StringBuilder();

        public abstract void AppendLine(LoggLevel loggLevel, string header, params string[] parms);
        public void LogError(string message)
        {
            AppendLine(LoggLevel.Error, _defaultHeader, message);
        }

        public void LogError(string message, Exception ex)
        {
            // The exception becomes a second message part that carries its message and stack
            // trace.
            AppendLine(LoggLevel.Error, _defaultHeader, message, "Exception Message: " + ex.Message + ", Stacktrace: " + ex.StackTrace);
        }
        public void LogError(string keyValue, params string[] message)
        {
            AppendLine(LoggLevel.Error, keyValue, message);
        }
        public void LogInfo(string message)
        {
            AppendLine(LoggLevel.Info, _defaultHeader, message);
        }
        public void LogSuccess(string message)
        {
            AppendLine(LoggLevel.Success, _defaultHeader, message);
        }
        public void LogSuccess(string keyValue, params string[] message)
        {
            AppendLine(LoggLevel.Success, keyValue, message);
        }

        public void LogInfo(string keyValue, params string[] message)
        {
            AppendLine(LoggLevel.Info, keyValue, message);
        }
    }
}
