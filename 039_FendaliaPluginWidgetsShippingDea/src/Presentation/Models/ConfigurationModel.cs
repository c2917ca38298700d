/*
 * Carries the configuration page's data: the active store scope, the default deadline with its
 * per-store override flag, and a list of warehouse deadlines that starts empty.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Widgets.ShippingDeadline.Presentation.Models;

public record ConfigurationModel : BaseNopModel
{
    public ConfigurationModel() => 
        Warehouses = new List<WarehouseDeadlineModel>();

    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Plugins.Widgets.ShippingDeadline.Fields.DefaultDeadline")]
    public DateTime DefaultDeadline { get; set; }

    public bool DefaultDeadline_OverrideForStore { get; set; }

    public IList<WarehouseDeadlineModel> Warehouses { get; set; }
}
