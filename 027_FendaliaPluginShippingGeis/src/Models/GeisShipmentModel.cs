namespace Fendalia.Plugin.Shipping.Geis.Models;

/// <summary>
/// Geis data of one order's shipment on the admin add-shipment page, prefilled from the checkout
/// record and the order; dimensions in millimetres.
/// </summary>
public class GeisShipmentModel
{
    public int OrderId { get; set; }
    public string? GeisCompanyName { get; set; }
    public string? GeisRecipientName { get; set; }
    public string? GeisPickupPointId { get; set; }
    public string? GeisPickupPointAddress { get; set; }
    public string? GeisPhone { get; set; }
    public string? GeisEmail { get; set; }
    public string? GeisEshopId { get; set; }
    public decimal GeisShippingPrice { get; set; }
    public string? GeisCurrency { get; set; }
    public bool GeisUseCashOnDelivery { get; set; }
    public decimal GeisCashOnDeliveryAmount { get; set; }
    public decimal GeisWeight { get; set; }
    public bool GeisSpecifyDimensions { get; set; }
    public decimal GeisLength { get; set; }
    public decimal GeisWidth { get; set; }
    public decimal GeisHeight { get; set; }
    public string? GeisNote { get; set; }
}
