/*
 * Saves the feed category text from the admin edit form when a product is updated. It stores the
 * text under the product generic attribute that GetCategoryTextAsync in the feed controller checks
 * before any category breadcrumb.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Catalog;
using Nop.Core.Events;
using Nop.Services.Common;
using Nop.Services.Catalog;
using Nop.Services.Events;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Events;

public class ProductUpdateConsumer : IConsumer<EntityUpdatedEvent<Product>>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IGenericAttributeService _genericAttributeService;

    public ProductUpdateConsumer(
        IHttpContextAccessor httpContextAccessor,
        IGenericAttributeService genericAttributeService)
    {
        _httpContextAccessor = httpContextAccessor;
        _genericAttributeService = genericAttributeService;
    }

    public async Task HandleEventAsync(EntityUpdatedEvent<Product> eventMessage)
    {
        var product = eventMessage.Entity;
        // Updates raised outside a request or by a request without a form are ignored.
        var request = _httpContextAccessor.HttpContext?.Request;
        // HasFormContentType is checked before Form, because reading Form on a non-form request
        // throws.
        var form = request != null && request.HasFormContentType ? request.Form : null;
        if (form == null)
        {
            return;
        }

        // If the field is absent, any stored value stays untouched. If it is present but empty, an
        // empty string is saved, and the feed treats that as unmapped because it tests for blank
        // values.
        if (form.TryGetValue(ZboziCzXMLFeedDefaults.ZboziCzProductCategoryAttributeName, out var title))
        {
            await _genericAttributeService.SaveAttributeAsync(
                product,
                ZboziCzXMLFeedDefaults.ZboziCzProductCategoryAttributeName,
                title.ToString());
        }
    }
}
