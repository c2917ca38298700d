/*
 * Keeps URL slugs for slug-supporting entities in step with their names and removes them when an
 * entity is deleted. Building the slug, making it unique and saving it are all delegated to the
 * platform URL record service. Both methods return an empty string on success; only an empty or
 * whitespace name produces a non-empty message, which callers can treat as error text.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Seo;
using Nop.Data;
using Nop.Services.Seo;
using System.Linq;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Implementations
{
    public sealed class UrlRecordHelper : IUrlRecordHelper
    {
        private readonly IUrlRecordService _urlRecordService;
        private readonly IRepository<UrlRecord> _urlRecordRepository;

        public UrlRecordHelper(
            IUrlRecordService urlRecordService,
            IRepository<UrlRecord> urlRecordRepository)
        {
            _urlRecordService = urlRecordService;
            _urlRecordRepository = urlRecordRepository;
        }

        /// <summary>
        /// T must be a stored entity that supports slugs, because its Id is used to look up the
        /// active slug and SaveSlugAsync attaches the new slug to it.
        /// </summary>
        public async Task<string> CreateOrUpdateUrlRecordAsync<T>(string name, string entityName, T entity) where T : BaseEntity, ISlugSupported
        {
            // A null entity throws when building the message.
            if (string.IsNullOrWhiteSpace(name))
                return $"Failed to create urld record for {entityName} {entity.Id}. Name cannot be empty";

            var currentSlug = await _urlRecordService.GetActiveSlugAsync(entity.Id, entityName);

            // The slug is derived from name and made unique, then compared case-insensitively so a
            // casing-only difference does not save a new slug.
            var newSlug = await _urlRecordService.GetSeNameAsync(name);
            newSlug = await _urlRecordService.ValidateSeNameAsync(entity, newSlug, name, true);

            // Update URL if needed
            if (!string.Equals(currentSlug, newSlug, System.StringComparison.OrdinalIgnoreCase))
            {
                await _urlRecordService.SaveSlugAsync(entity, newSlug);
            }
            return "";
        }


        /// <summary>
        /// Rows are matched on both entity id and entity name, so records of another entity type
        /// that share the same id are kept; the returned message is always empty.
        /// </summary>
        public async Task<string> DeleteUrlRecordsAsync(string entityName, int entityId)
        {
            string message = "";

            // Find all URL records related to this entity
            var urlRecordsToDelete = await _urlRecordRepository.Table
                .Where(ur => ur.EntityId == entityId && ur.EntityName == entityName)
                .ToListAsync();

            if (urlRecordsToDelete.Any())
            {
                await _urlRecordService.DeleteUrlRecordsAsync(urlRecordsToDelete);
            }
            return message;
        }

    }
}
