/*
 * One order row, holding its id, UTC creation time and details link.
 */
using System;

namespace Fendalia.Plugin.Widgets.SimpleUserAccount.Presentation.Models;

public class OrderHistoryModel
{
    public int Id { get; set; }
    public DateTime CreatedDate { get; set; }
    public string Url { get; set; }
}
