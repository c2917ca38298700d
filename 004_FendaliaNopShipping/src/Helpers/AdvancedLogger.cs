using Nop.Services.Logging;

namespace Fendalia.Nop.Shipping.Helpers
{
    /// <summary>
    /// Wrapper around nopCommerce <see cref="ILogger"/> that gates log writes behind an "advanced logging" flag.
    /// Used by Fendalia shipping plugins.
    /// </summary>
    public class AdvancedLogger
    {
        private readonly ILogger _logger;
        private readonly bool _isAdvancedEnabled;
        private readonly string _prefix;

        /// <summary>
        /// Creates a new <see cref="AdvancedLogger"/>.
        /// </summary>
        /// <param name="logger">Underlying nopCommerce logger.</param>
        /// <param name="isAdvancedEnabled">When <c>true</c>, log methods forward to <paramref name="logger"/>; otherwise they return immediately.</param>
        /// <param name="prefix">Plugin tag prepended to each message, e.g. "DPD" => "DPD: message".</param>
        public AdvancedLogger(ILogger logger, bool isAdvancedEnabled, string prefix = null)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _isAdvancedEnabled = isAdvancedEnabled;
            // A blank prefix is stored as null, so messages are written without a leading ": ".
            _prefix = string.IsNullOrWhiteSpace(prefix) ? null : prefix.Trim();
        }

        private string WithPrefix(string message)
        {
            if (string.IsNullOrWhiteSpace(_prefix))
                return message;

            return $"{_prefix}: {message}";
        }

        /// <summary>
        /// Writes an Information-level log entry when advanced logging is enabled. Otherwise returns <see cref="Task.CompletedTask"/>.
        /// </summary>
        /// <param name="message">Log message.</param>
        public Task InfoAsync(string message)
        {
            // Info and warning entries are only written when advanced logging is on. Callers can
            // therefore log verbosely without a cost in normal operation.
            if (!_isAdvancedEnabled)
                return Task.CompletedTask;

            return _logger.InformationAsync(WithPrefix(message));
        }

        /// <summary>
        /// Writes a Warning-level log entry when advanced logging is enabled. Otherwise returns <see cref="Task.CompletedTask"/>.
        /// </summary>
        /// <param name="message">Log message.</param>
        public Task WarningAsync(string message)
        {
            if (!_isAdvancedEnabled)
                return Task.CompletedTask;

            return _logger.WarningAsync(WithPrefix(message));
        }

        /// <summary>
        /// Writes an Error-level log entry. Errors are NOT gated by the advanced flag — they always reach the log.
        /// </summary>
        /// <param name="message">Log message.</param>
        /// <param name="ex">Optional exception. When provided, nopCommerce records the exception with the stack trace.</param>
        public Task ErrorAsync(string message, Exception ex = null)
        {
            // Errors skip the advanced-logging check so that failures are always recorded.
            message = WithPrefix(message);

            // The overload is chosen by whether an exception was passed, so a null exception is
            // never handed to the logger.
            if (ex is null)
                return _logger.ErrorAsync(message);

            return _logger.ErrorAsync(message, ex);
        }
    }
}
