/*
 * Creates or updates the slug record for any slug-supporting entity from a name.
 */
using Nop.Core;
using Nop.Core.Domain.Seo;

namespace Fendalia.Plugin.Misc.ImportShoptet.Services.Interfaces;

public interface IUrlRecordHelperService
{
    Task CreateOrUpdateUrlRecordAsync<T>(T entity, string name) where T : BaseEntity, ISlugSupported;
}
