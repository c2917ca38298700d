using Nop.Core;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain;

/// <summary>
/// Links a representative's customer account to one customer they look after; several rows may
/// share either side.
/// </summary>
public class SalesRepresentativeCustomerMapping : BaseEntity
{
    /// <summary>
    /// ID of the sales representative customer
    /// </summary>
    public int CustomerId { get; set; }

    /// <summary>
    /// ID of the target customer
    /// </summary>
    public int TargetCustomerId { get; set; }
}
