/*
 * Severity labels that the loggers write by name into each log line.
 */
namespace Fendalia.Nop.Utils.Logging
{
    public enum LoggLevel
    {
        Error, Success, Info
    }
}
