/*
 * Creates or updates an entity's SEO slug from a name, and deletes an entity's URL records by
 * entity name and id.
 */
using Nop.Core;
using Nop.Core.Domain.Seo;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Interfaces
{
    public interface IUrlRecordHelper
    {
        Task<string> CreateOrUpdateUrlRecordAsync<T>(string name, string entityName, T entity) where T : BaseEntity, ISlugSupported;
        Task<string> DeleteUrlRecordsAsync(string entityName, int entityId);
    }
}
