/*
 * Plain data carrier for one pickup location, pairing its address parts with a preformatted
 * address line and a carrier-side identifier.
 */
using Newtonsoft.Json;

namespace Fendalia.Plugin.Shipping.DPD.Presentation.Models;

public class DPDPickupPointModel
{
    public string Id { get; set; }
    public string Name{ get; set; }
    public string Street { get; set; }
    public string City { get; set; }
    public string Zip { get; set; }
    public string Country { get; set; }
    public int CarrierId { get; set; }
    public string CarrierPickupPointId { get; set; }
    public string FormattedAddress { get; set; }
    public bool IsPickupPoint { get; set; }
}
