// Stand-in for the shop host's discount mappings (named by the product service's constructor).
namespace Nop.Core.Domain.Discounts;

public partial class DiscountProductMapping : BaseEntity
{
    public int EntityId { get; set; }
}

public partial class Discount : BaseEntity
{
    public string Name { get; set; }
}
