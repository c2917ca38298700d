/*
 * Maps the account lookup reply: the account's it4emId, names and contact, a postal address
 * without a house number, and an active flag.
 */
namespace Fendalia.Plugin.Shipping.DPD.Api.DTO;

public class DPDGetAccountResponse
{
    /// <summary>
    /// Read as an int, while DPDPickupCustomerAddressRef holds It4emId as a long, so assigning this
    /// value there widens it implicitly without loss.
    /// </summary>
    public int it4emId { get; set; }
    public DpdInfo info { get; set; }
    public DpdAddress address { get; set; }
    public bool isActive { get; set; }
}

public class DpdInfo
{
    public string name1 { get; set; }
    public string name2 { get; set; }
    public DpdContact contact { get; set; }
}

public class DpdContact
{
    public string email { get; set; }
    public string person { get; set; }
    public string phone { get; set; }
}

public class DpdAddress
{
    public string city { get; set; }
    public DpdCountry country { get; set; }
    public string postalCode { get; set; }
    public string street { get; set; }
}

public class DpdCountry
{
    public string isoAlpha3 { get; set; }
}
