/*
 * Copies a Zbozi.cz category choice from the posted admin form onto an updated nopCommerce
 * category. When a category update event fires, the handler reads the current request's form. If
 * the form holds a field named by ZboziCzProductCategoryAttributeName, the handler saves its value
 * as a generic attribute of that category under ZboziCzCategoryCategoryAttributeName.
 */
using Microsoft.AspNetCore.Http;
using Nop.Core.Events;
using Nop.Core.Domain.Catalog;
using Nop.Services.Common;
using Nop.Services.Events;
using Nop.Core;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.Events;
public class CategoryUpdateConsumer : IConsumer<EntityUpdatedEvent<Category>>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IGenericAttributeService _genericAttributeService;

    public CategoryUpdateConsumer(
        IHttpContextAccessor httpContextAccessor,
        IGenericAttributeService genericAttributeService)
    {
        _httpContextAccessor = httpContextAccessor;
        _genericAttributeService = genericAttributeService;
    }

    public async System.Threading.Tasks.Task HandleEventAsync(EntityUpdatedEvent<Category> eventMessage)
    {
        var category = eventMessage.Entity;
        // Null when the update happens outside an HTTP request (for example from a scheduled
        // task) or on a request without a form, so the method returns early.
        var request = _httpContextAccessor.HttpContext?.Request;
        var form = request != null && request.HasFormContentType ? request.Form : null;

        if (form == null)
            return;

        // A form without that field leaves the stored attribute unchanged, and ToString joins
        // multiple posted values with commas.
        if (form.TryGetValue(ZboziCzXMLFeedDefaults.ZboziCzProductCategoryAttributeName, out var zboziSelected))
        {
            await _genericAttributeService
                .SaveAttributeAsync(category, ZboziCzXMLFeedDefaults.ZboziCzCategoryCategoryAttributeName,
                    zboziSelected.ToString());
        }
    }
}
