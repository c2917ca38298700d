/*
 * Tells whether an order uses PPL, its shipment exists, and its model.
 */
namespace Fendalia.Plugin.Shipping.PPL.Presentation.Models;

public sealed class PPLShipmentConfigurationResult
{
    public bool IsPplOrder { get; init; }
    public bool ShipmentFound { get; init; }
    public PPLShipmentModel? Model { get; init; }
}
