/*
 * Wraps the order rows for the history view; the list starts empty, never null.
 */
using System.Collections.Generic;

namespace Fendalia.Plugin.Widgets.SimpleUserAccount.Presentation.Models;

public class OrderHistoryListModel
{
    public List<OrderHistoryModel> orderHistoryModels { get; set; } = new();
}
