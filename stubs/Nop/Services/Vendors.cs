// Stand-in for the shop host's vendor service (named by the product service's constructor).
namespace Nop.Services.Vendors;

public interface IVendorService
{
}

public partial class VendorService : IVendorService
{
}
