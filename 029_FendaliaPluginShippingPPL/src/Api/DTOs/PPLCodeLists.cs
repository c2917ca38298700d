namespace Fendalia.Plugin.Shipping.PPL.Api.DTOs;

/// <summary>
/// One entry of the status code list.
/// </summary>
public class PPLStatusCodeDto
{
    public string Code { get; set; } = string.Empty;
}

/// <summary>
/// One entry of the shipment phase list.
/// </summary>
public class PPLShipmentPhaseDTO
{
}
