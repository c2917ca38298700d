/*
 * Whenever a category is updated during a form post, copies the posted Heureka category field onto
 * that category as a generic attribute, which the feed's category lookup reads.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Events;
using Nop.Services.Common;
using Nop.Services.Events;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Fendalia;
using Fendalia.Plugin.Misc.HeurekaXMLFeed;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Events
{
    public class CategoryUpdateConsumer : IConsumer<EntityUpdatedEvent<Category>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IGenericAttributeService _genericAttributeService;

        public CategoryUpdateConsumer(IHttpContextAccessor httpContextAccessor, IGenericAttributeService genericAttributeService)
        {
            _httpContextAccessor = httpContextAccessor;
            _genericAttributeService = genericAttributeService;
        }

        public async Task HandleEventAsync(EntityUpdatedEvent<Category> eventMessage)
        {
            var category = eventMessage.Entity;
            var request = _httpContextAccessor.HttpContext?.Request;
            var form = request != null && request.HasFormContentType ? request.Form : null;
            // Updates raised outside a request with form content change nothing.
            if (form == null) return;
            // Only a present field is saved; a field posted empty is still saved as an empty
            // string, and repeated fields are joined with commas by StringValues.ToString.
            if (form.TryGetValue(HeurekaXMLFeedDefaults.HeurekaCategoryCategoryAttributeName, out var value))
            {
                await _genericAttributeService.SaveAttributeAsync(category, HeurekaXMLFeedDefaults.HeurekaCategoryCategoryAttributeName, value.ToString());
            }
        }
    }
}
