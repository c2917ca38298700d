namespace Fendalia.Plugin.Shipping.PPL.Core.Enums;

/// <summary>
/// PPL product codes; the member names are sent as the codes. CB marks cross-border products,
/// COD those with cash on delivery, BUSS the collection of parcels from the sender.
/// </summary>
public enum PPLProduct
{
    BUSS,
    PPL_PARCELSHOP,
    PPL_PARCELSHOP_COD,
    PPL_CONNECT,
    PPL_CONNECT_COD,
    PPL_CB_PARCELSHOP,
    PPL_CB_PARCELSHOP_COD,
    PPL_CB_CONNECT,
    PPL_CB_CONNECT_COD
}
