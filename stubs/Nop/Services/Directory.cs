// Stand-in for the shop host's directory services.
using Nop.Core.Domain.Directory;
using Nop.Data;

namespace Nop.Services.Directory;

public interface ICountryService
{
    Task<Country> GetCountryByIdAsync(int countryId);
    Task<Country> GetCountryByTwoLetterIsoCodeAsync(string twoLetterIsoCode);
    Task<Country> GetCountryByThreeLetterIsoCodeAsync(string threeLetterIsoCode);
    Task<IList<Country>> GetAllCountriesAsync(int languageId = 0, bool showHidden = false);
}

public interface IStateProvinceService
{
    Task<StateProvince> GetStateProvinceByIdAsync(int stateProvinceId);
    Task<IList<StateProvince>> GetStateProvincesByCountryIdAsync(int countryId, int languageId = 0, bool showHidden = false);
}

public partial class StateProvinceService : IStateProvinceService
{
    private readonly IRepository<StateProvince> _stateProvinceRepository;

    public StateProvinceService(IRepository<StateProvince> stateProvinceRepository)
    {
        _stateProvinceRepository = stateProvinceRepository;
    }

    public virtual Task<StateProvince> GetStateProvinceByIdAsync(int stateProvinceId) => _stateProvinceRepository.GetByIdAsync(stateProvinceId);

    /// <summary>
    /// In this stub languageId has no effect, so states with the same display order are sorted by
    /// their stored names. The host sorts them by their names in that language when a language is
    /// given.
    /// </summary>
    public virtual Task<IList<StateProvince>> GetStateProvincesByCountryIdAsync(int countryId, int languageId = 0, bool showHidden = false) =>
        _stateProvinceRepository.GetAllAsync(query => query.Where(s => s.CountryId == countryId && (showHidden || s.Published))
            .OrderBy(s => s.DisplayOrder).ThenBy(s => s.Name));
}

public partial class CountryService : ICountryService
{
    private readonly IRepository<Country> _countryRepository;

    public CountryService(IRepository<Country> countryRepository)
    {
        _countryRepository = countryRepository;
    }

    public virtual Task<Country> GetCountryByIdAsync(int countryId) => _countryRepository.GetByIdAsync(countryId);

    /// <summary>
    /// As with states, languageId is ignored here. The host sorts countries with the same display
    /// order by their names in that language.
    /// </summary>
    public virtual Task<IList<Country>> GetAllCountriesAsync(int languageId = 0, bool showHidden = false) =>
        _countryRepository.GetAllAsync(query => query.Where(c => showHidden || c.Published).OrderBy(c => c.DisplayOrder).ThenBy(c => c.Name));

    public virtual Task<Country> GetCountryByThreeLetterIsoCodeAsync(string threeLetterIsoCode) =>
        Task.FromResult(_countryRepository.Table.FirstOrDefault(c =>
            string.Equals(c.ThreeLetterIsoCode, threeLetterIsoCode, StringComparison.InvariantCultureIgnoreCase))!);

    public virtual Task<Country> GetCountryByTwoLetterIsoCodeAsync(string twoLetterIsoCode) =>
        Task.FromResult(_countryRepository.Table.FirstOrDefault(c =>
            string.Equals(c.TwoLetterIsoCode, twoLetterIsoCode, StringComparison.InvariantCultureIgnoreCase))!);
}

public interface ICurrencyService
{
    Task<Currency> GetCurrencyByCodeAsync(string currencyCode);
    Task<Currency> GetCurrencyByIdAsync(int currencyId);
    Task<IList<Currency>> GetAllCurrenciesAsync(bool showHidden = false, int storeId = 0);
    Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrencyCode);
    Task<decimal> ConvertCurrencyAsync(decimal amount, Currency sourceCurrencyCode, Currency targetCurrencyCode);
    decimal ConvertCurrency(decimal amount, decimal exchangeRate);
}

public partial class CurrencyService : ICurrencyService
{
    private readonly IRepository<Currency> _currencyRepository;
    private readonly CurrencySettings _currencySettings;

    public CurrencyService(IRepository<Currency> currencyRepository, CurrencySettings currencySettings)
    {
        _currencyRepository = currencyRepository;
        _currencySettings = currencySettings;
    }

    public virtual Task<Currency> GetCurrencyByIdAsync(int currencyId) => _currencyRepository.GetByIdAsync(currencyId);

    /// <summary>
    /// storeId is ignored here, so currencies of every store are listed. The host keeps only the
    /// currencies mapped to the store when storeId is above zero.
    /// </summary>
    public virtual Task<IList<Currency>> GetAllCurrenciesAsync(bool showHidden = false, int storeId = 0) =>
        _currencyRepository.GetAllAsync(query => query.Where(c => showHidden || c.Published).OrderBy(c => c.DisplayOrder).ThenBy(c => c.Id));

    public virtual async Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrencyCode)
    {
        var primary = await GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);
        return primary == null ? amount : await ConvertCurrencyAsync(amount, primary, targetCurrencyCode);
    }

    public virtual Task<Currency> GetCurrencyByCodeAsync(string currencyCode) =>
        Task.FromResult(_currencyRepository.Table.FirstOrDefault(c =>
            string.Equals(c.CurrencyCode, currencyCode, StringComparison.InvariantCultureIgnoreCase))!);

    /// <summary>
    /// Through the primary exchange currency: amount / source rate * target rate.
    /// </summary>
    public virtual Task<decimal> ConvertCurrencyAsync(decimal amount, Currency sourceCurrencyCode, Currency targetCurrencyCode)
    {
        if (sourceCurrencyCode.Id == targetCurrencyCode.Id)
            return Task.FromResult(amount);
        return Task.FromResult(amount / sourceCurrencyCode.Rate * targetCurrencyCode.Rate);
    }

    public virtual decimal ConvertCurrency(decimal amount, decimal exchangeRate) => amount * exchangeRate;
}
