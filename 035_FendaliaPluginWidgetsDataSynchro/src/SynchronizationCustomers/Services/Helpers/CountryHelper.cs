/*
 * Turns a country code and a state name from synchronized customer data into nopCommerce row IDs
 * by querying the Country and StateProvince tables. Both methods report every blank input, miss or
 * query exception as 0 and, when a log builder is passed, as a log line. The state lookup needs a
 * resolved country ID.
 */
using Nop.Core.Domain.Directory;
using Nop.Data;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Helpers
{
    internal class CountryHelper
    {
        private readonly IRepository<Country> _countryRepository;
        private readonly IRepository<StateProvince> _stateProvinceRepository;
        public CountryHelper(IRepository<Country> countryRepository, IRepository<StateProvince> stateProvinceRepository)
        {
            _countryRepository = countryRepository;
            _stateProvinceRepository = stateProvinceRepository;
        }
        /// <summary>
        /// Matches on the state's Name within one country, ignoring case and surrounding spaces.
        /// </summary>
        public async Task<int> GetStateProvinceIdAsync(string stateName, int countryId, StringBuilder logBuilder = null)
        {
            // Checked first so that an unresolved country, which GetCountryIdAsync reports as 0,
            // returns without a query.
            if (countryId == 0)
            {
                logBuilder?.AppendLine("Country ID is 0, skipping setting state/province ID.");
                return 0;
            }
            if (string.IsNullOrWhiteSpace(stateName))
            {
                logBuilder?.AppendLine("State code is null, skipping setting state/province ID.");
                return 0;
            }

            try
            {
                stateName = stateName.Trim().ToLower();
                var state = await _stateProvinceRepository.Table.FirstOrDefaultAsync(sp => (sp.Name.ToLower() == stateName || sp.Name.ToLower() == stateName) && sp.CountryId == countryId);

                if (state == null)
                {
                    logBuilder?.AppendLine($"Could not find state/province by code {stateName} for country ID {countryId}, setting state/province ID failed.");
                    return 0;
                }

                return state.Id;
            }
            catch (Exception e)
            {
                logBuilder?.AppendLine($"Error getting StateProvinceId for code '{stateName}' and country ID '{countryId}': {e.Message}");
                return 0;
            }
        }
        /// <summary>
        /// Accepts an ISO alpha-2 or alpha-3 code. For example, " cz " is trimmed and lowered to
        /// "cz" and matches a row whose TwoLetterIsoCode is "CZ".
        /// </summary>
        public async Task<int> GetCountryIdAsync(string countryCode, StringBuilder logBuilder = null)
        {
            if (string.IsNullOrWhiteSpace(countryCode))
            {
                logBuilder?.AppendLine("Country code is null, skipping setting country ID.");
                return 0;
            }

            try
            {
                countryCode = countryCode.Trim().ToLower();
                var country = await _countryRepository.Table.FirstOrDefaultAsync(c => c.TwoLetterIsoCode.ToLower() == countryCode || c.ThreeLetterIsoCode.ToLower() == countryCode);

                if (country == null)
                {
                    logBuilder?.AppendLine($"Could not find country by code {countryCode}, setting country ID failed.");
                    return 0;
                }

                return country.Id;
            }
            catch (Exception e)
            {
                // A query failure maps to the same 0 as a miss, so only the log line tells the two
                // apart.
                logBuilder?.AppendLine($"Error getting CountryId for code '{countryCode}': {e.Message}");
                return 0;
            }
        }
    }
}
