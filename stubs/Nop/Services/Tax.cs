// Stand-in for the shop host's tax service; the parts name it in constructors only.
namespace Nop.Services.Tax;

public interface ITaxService
{
}

public partial class TaxService : ITaxService
{
}
