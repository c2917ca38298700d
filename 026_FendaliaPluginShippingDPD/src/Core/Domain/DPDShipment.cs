using Fendalia.Nop.Shipping.Core.Domain;
using Fendalia.Plugin.Shipping.DPD.Core.Enums;

namespace Fendalia.Plugin.Shipping.DPD.Core.Domain;

/// <summary>
/// DPD shipment (includes also pickup shipments processing)
/// </summary>
public class DPDShipment : BaseCarrierShipment
{
    #region Properties

    /// <summary>
    /// The shipment status is stored as PickupPointStatus and saved as an int, with 0 as the
    /// default.
    /// </summary>
    public PickupPointStatus Status { get; set; }

    #endregion
}
