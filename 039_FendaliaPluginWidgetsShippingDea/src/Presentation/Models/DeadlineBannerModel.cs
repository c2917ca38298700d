/*
 * Holds what the deadline banner shows: message, deadline, time remaining, and whether it is still
 * ahead.
 */
namespace Fendalia.Plugin.Widgets.ShippingDeadline.Presentation.Models;

public class DeadlineBannerModel
{
    public string Message { get; set; }
    public bool IsBeforeDeadline { get; set; }
    public TimeSpan TimeRemaining { get; set; }
    public DateTime Deadline { get; set; }
}
