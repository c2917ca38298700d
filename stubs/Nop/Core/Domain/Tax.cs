// Stand-in for the shop host's tax domain.
namespace Nop.Core.Domain.Tax;

public enum TaxDisplayType
{
    IncludingTax = 0,
    ExcludingTax = 10
}

public partial class TaxSettings : Nop.Core.Configuration.ISettings
{
    public TaxDisplayType TaxDisplayType { get; set; } = TaxDisplayType.IncludingTax;
}
