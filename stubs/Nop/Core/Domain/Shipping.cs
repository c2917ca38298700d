// Stand-in for the shop host's shipping entities.
namespace Nop.Core.Domain.Shipping;

public partial class Warehouse : BaseEntity
{
    public string Name { get; set; }
    public string AdminComment { get; set; }
    public int AddressId { get; set; }
}
