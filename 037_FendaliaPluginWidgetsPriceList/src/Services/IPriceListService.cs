/*
 * Contract for applying an envelope's price lists, returning a result string that is logged.
 */
using Fendalia.Plugin.Widgets.PriceList.DTOs;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.PriceList.Services
{
    public interface IPriceListService
    {
        Task<string> ProcessPriceLists(PriceListEnvelopeDTO envelope);
    }
}
