/*
 * Derives a search-engine name from the given text through the URL record service and saves it as
 * the slug of any slug-supporting entity. The product import calls it after each insert and
 * update.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.ImportShoptet.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Seo;
using Nop.Services.Seo;

namespace Fendalia.Plugin.Misc.ImportShoptet.Services.Implementations;
public class UrlRecordHelperService(IUrlRecordService urlRecordService) : IUrlRecordHelperService
    {
    public async Task CreateOrUpdateUrlRecordAsync<TEntity>(TEntity entity, string name)
        where TEntity : BaseEntity, ISlugSupported
    {
        var seName = await urlRecordService.GetSeNameAsync(name, true, true);
        await urlRecordService.SaveSlugAsync(entity, seName, 0);
    }
}
