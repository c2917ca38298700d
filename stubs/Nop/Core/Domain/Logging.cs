// Stand-in for the shop host's log entity.
namespace Nop.Core.Domain.Logging;

/// <summary>
/// This stub lacks the host's Fatal level (50).
/// </summary>
public enum LogLevel
{
    Debug = 10,
    Information = 20,
    Warning = 30,
    Error = 40
}

public partial class Log : BaseEntity
{
    public int LogLevelId { get; set; }
    public string ShortMessage { get; set; }
    public string FullMessage { get; set; }
    public int? CustomerId { get; set; }
    public DateTime CreatedOnUtc { get; set; }

    public LogLevel LogLevel
    {
        get => (LogLevel)LogLevelId;
        set => LogLevelId = (int)value;
    }
}
