/*
 * Keeps nopCommerce URL records (slugs) in step with entity names: one method builds, validates
 * and saves a slug from a name, the other removes every URL record matching an entity name and id.
 * Both report through a returned string that stays empty when nothing went wrong.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Seo;
using Nop.Data;
using Nop.Services.Seo;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Implementations
{
    internal class UrlHelper : IUrlHelper
    {
        private readonly IUrlRecordService _urlRecordService;
        private readonly IRepository<UrlRecord> _urlRecordRepository;

        public UrlHelper(
            IUrlRecordService urlRecordService,
            IRepository<UrlRecord> urlRecordRepository)
        {
            _urlRecordService = urlRecordService;
            _urlRecordRepository = urlRecordRepository;
        }

        public async Task<string> CreateOrUpdateUrlRecordAsync<T>(string name, string entityName, T entity) where T : BaseEntity, ISlugSupported
        {
            // A blank name produces an error message and no slug is read or saved.
            if (String.IsNullOrWhiteSpace(name))
            {
                return $"Failed to create urld record for {entityName} {entity.Id}. Name cannot be empty";
            }

            var currentSlug = await _urlRecordService.GetActiveSlugAsync(entity.Id, name, 0);
            var targetSlug = await _urlRecordService.GetSeNameAsync(name, true, true);
            // Validation may alter the generated slug, so the comparison below uses the validated
            // value.
            targetSlug = await _urlRecordService.ValidateSeNameAsync(entity, targetSlug, name, true);

            // The comparison ignores case, so a slug differing only in letter case is not saved
            // again.
            if (!String.Equals(currentSlug, targetSlug, StringComparison.OrdinalIgnoreCase))
            {
                await _urlRecordService.SaveSlugAsync(entity, targetSlug, 0);
            }

            return "";
        }

        public async Task<string> DeleteUrlRecordsAsync(string entityName, int entityId)
        {
            var message = "";

            // Filters only on id and entity name, so records of every language, active or not, are
            // collected.
            var urlRecords = await _urlRecordRepository.Table
                .Where(ur => ur.EntityId == entityId && ur.EntityName == entityName)
                .ToListAsync();

            if (urlRecords.Any())
            {
                await _urlRecordService.DeleteUrlRecordsAsync(urlRecords);
            }
            // Always empty.
            return message;
        }
    }
}
