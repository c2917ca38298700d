// Stand-in for the shop host's log: entries are kept as Log entities (readable by tests and
// the admin), and also go to the program's console log.
using Microsoft.Extensions.Logging;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Logging;
using Nop.Data;
using LogLevel = Nop.Core.Domain.Logging.LogLevel;

namespace Nop.Services.Logging;

public interface ILogger
{
    Task InformationAsync(string message, Exception? exception = null, Customer? customer = null);
    Task WarningAsync(string message, Exception? exception = null, Customer? customer = null);
    Task ErrorAsync(string message, Exception? exception = null, Customer? customer = null);
    void Information(string message, Exception? exception = null, Customer? customer = null);
    void Warning(string message, Exception? exception = null, Customer? customer = null);
    void Error(string message, Exception? exception = null, Customer? customer = null);
    Task InsertLogAsync(LogLevel logLevel, string shortMessage, string fullMessage = "", Customer? customer = null);
}

public partial class DefaultLogger : ILogger
{
    private readonly IRepository<Log> _logRepository;
    private readonly ILogger<DefaultLogger> _consoleLogger;

    public DefaultLogger(IRepository<Log> logRepository, ILogger<DefaultLogger> consoleLogger)
    {
        _logRepository = logRepository;
        _consoleLogger = consoleLogger;
    }

    protected virtual async Task InsertLogAsync(LogLevel level, string message, Exception? exception, Customer? customer)
    {
        _consoleLogger.Log(level switch
        {
            LogLevel.Error => Microsoft.Extensions.Logging.LogLevel.Error,
            LogLevel.Warning => Microsoft.Extensions.Logging.LogLevel.Warning,
            _ => Microsoft.Extensions.Logging.LogLevel.Information
        }, exception, "{Message}", message);
        // Only the level, the messages, the customer and the time are stored. The host also fills
        // the IP address, page URL and referrer from the request, and it skips messages that match
        // its ignore word list.
        await _logRepository.InsertAsync(new Log
        {
            LogLevel = level,
            ShortMessage = message,
            FullMessage = exception?.ToString() ?? string.Empty,
            CustomerId = customer?.Id,
            CreatedOnUtc = DateTime.UtcNow
        }, false);
    }

    public virtual async Task InsertLogAsync(LogLevel logLevel, string shortMessage, string fullMessage = "", Customer? customer = null)
    {
        _consoleLogger.Log(logLevel switch
        {
            LogLevel.Error => Microsoft.Extensions.Logging.LogLevel.Error,
            LogLevel.Warning => Microsoft.Extensions.Logging.LogLevel.Warning,
            _ => Microsoft.Extensions.Logging.LogLevel.Information
        }, "{Message}", shortMessage);
        await _logRepository.InsertAsync(new Log { LogLevel = logLevel, ShortMessage = shortMessage, FullMessage = fullMessage, CustomerId = customer?.Id, CreatedOnUtc = DateTime.UtcNow }, false);
    }

    public virtual Task InformationAsync(string message, Exception? exception = null, Customer? customer = null) => InsertLogAsync(LogLevel.Information, message, exception, customer);
    public virtual Task WarningAsync(string message, Exception? exception = null, Customer? customer = null) => InsertLogAsync(LogLevel.Warning, message, exception, customer);
    public virtual Task ErrorAsync(string message, Exception? exception = null, Customer? customer = null) => InsertLogAsync(LogLevel.Error, message, exception, customer);
    public virtual void Information(string message, Exception? exception = null, Customer? customer = null) => InformationAsync(message, exception, customer).Wait();
    public virtual void Warning(string message, Exception? exception = null, Customer? customer = null) => WarningAsync(message, exception, customer).Wait();
    public virtual void Error(string message, Exception? exception = null, Customer? customer = null) => ErrorAsync(message, exception, customer).Wait();
}
