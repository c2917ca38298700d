/*
 * Model carrying two flags for a DPD option: pickup and box delivery.
 */
namespace Fendalia.Plugin.Shipping.DPD.Presentation.Models
{
    public class DpdOptionTypeInfo
    {
        public bool Pickup { get; set; }
        public bool AllowBoxDelivery { get; set; }
    }
}
