using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Interfaces
{
    public interface IElasticMarkerService
    {
        /// <summary>
        /// Zkontroluje, které produkty z daného seznamu (podle jména) si zákazník už koupil.
        /// </summary>
        /// <param name="names">Seznam názvů produktů z DOM</param>
        /// <returns>Seznam produktů, které byly zakoupeny</returns>
        Task<IEnumerable<object>> CheckPurchasedProductsAsync(List<string> names);
    }
}
