namespace Fendalia.Plugin.Shipping.PPL.Presentation.Models;

/// <summary>
/// Represents a PPL pickup point with address details.
/// </summary>
public class PPLPickupPointModel
{
    /// <summary>
    /// The unique identifier of the pickup point in PPL network
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// The name of the pickup point
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The street address of the pickup point
    /// </summary>
    public string Street { get; set; }

    /// <summary>
    /// The city where the pickup point is located
    /// </summary>
    public string City { get; set; }

    /// <summary>
    /// The postal code of the pickup point
    /// </summary>
    public string Zip { get; set; }

    /// <summary>
    /// The country where the pickup point is located
    /// </summary>
    public string Country { get; set; }

    /// <summary>
    /// The carrier ID
    /// </summary>
    public int CarrierId { get; set; }

    /// <summary>
    /// The carrier's pickup point ID
    /// </summary>
    public string CarrierPickupPointId { get; set; }

    /// <summary>
    /// Formatted address string for display purposes
    /// </summary>
    public string FormattedAddress { get; set; }

    /// <summary>
    /// Indicates whether this is a pickup point
    /// </summary>
    public bool IsPickupPoint { get; set; }
}
