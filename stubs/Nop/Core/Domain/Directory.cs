// Stand-in for the shop host's directory entities.
namespace Nop.Core.Domain.Directory;

public partial class Country : BaseEntity
{
    public string Name { get; set; }
    public string TwoLetterIsoCode { get; set; }
    public string ThreeLetterIsoCode { get; set; }
    public bool Published { get; set; }
    public int DisplayOrder { get; set; }
}

public partial class StateProvince : BaseEntity
{
    public int CountryId { get; set; }
    public string Name { get; set; }
    public bool Published { get; set; }
    public int DisplayOrder { get; set; }
}

public partial class Currency : BaseEntity
{
    public string Name { get; set; }
    public string CurrencyCode { get; set; }

    /// <summary>
    /// Units of this currency for one unit of the primary exchange currency.
    /// </summary>
    public decimal Rate { get; set; }
    public string DisplayLocale { get; set; }
    public bool Published { get; set; }
    public int DisplayOrder { get; set; }
}

public partial class CurrencySettings : Nop.Core.Configuration.ISettings
{
    public int PrimaryStoreCurrencyId { get; set; }
    public int PrimaryExchangeRateCurrencyId { get; set; }
}
