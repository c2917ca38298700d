/*
 * One warehouse's row on the configuration page: its id, name and address id, a deadline kept as
 * text, and a per-store override flag.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.ShippingDeadline.Presentation.Models;

public record WarehouseDeadlineModel : BaseNopModel
{
    public int WarehouseId { get; set; }

    public string WarehouseName { get; set; }

    public int AddressId { get; set; }

    public string Deadline { get; set; }

    public bool Deadline_OverrideForStore { get; set; }
}
