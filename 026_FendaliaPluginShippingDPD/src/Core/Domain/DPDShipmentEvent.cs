using Fendalia.Nop.Shipping.Core.Domain;

namespace Fendalia.Plugin.Shipping.DPD.Core.Domain;

/// <summary>
/// DPD shipment event
/// </summary>
public class DPDShipmentEvent : BaseShipmentEvent
{
    
}
