namespace Fendalia.Plugin.Shipping.PPL.Api.DTOs;

/// <summary>
/// One address of the PPL customer account; the one marked Default serves as the sender.
/// </summary>
public class PPLCustomerAddressResponse
{
    public string? Name { get; set; }
    public string? Street { get; set; }
    public string? City { get; set; }
    public string? ZipCode { get; set; }
    public string? Country { get; set; }
    public bool Default { get; set; }
}
