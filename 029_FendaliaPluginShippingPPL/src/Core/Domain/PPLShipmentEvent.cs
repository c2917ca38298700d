using Fendalia.Nop.Shipping.Core.Domain;

namespace Fendalia.Plugin.Shipping.PPL.Core.Domain
{
    /// <summary>
    /// Represents an PPL pickup point event entity.
    /// </summary>
    public class PPLShipmentEvent : BaseShipmentEvent
    {
    }
}
