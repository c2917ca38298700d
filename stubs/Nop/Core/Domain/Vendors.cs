// Stand-in for the shop host's vendor entities.
namespace Nop.Core.Domain.Vendors;

public partial class Vendor : BaseEntity
{
    public string Name { get; set; }
}

public partial class VendorAttribute : BaseEntity
{
    public string Name { get; set; }
}

public partial class VendorAttributeValue : BaseEntity
{
    public int AttributeId { get; set; }
    public string Name { get; set; }
}
