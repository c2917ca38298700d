namespace Fendalia.Plugin.Shipping.PPL.Core.Enums;

/// <summary>
/// Kind of a PPL order; the member name is sent.
/// </summary>
public enum PPLOrderType
{
    CollectionOrder
}
