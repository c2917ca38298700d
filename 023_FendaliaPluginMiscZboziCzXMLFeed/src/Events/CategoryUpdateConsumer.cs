/*
 * Copies a feed category mapping from the admin form onto a category when that category is
 * updated. It reads the form field named by the product-category constant and stores the value as
 * the category attribute. GetCategoryTextAsync in the feed controller later reads that attribute
 * from breadcrumbs.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Catalog;
using Nop.Core.Events;
using Nop.Services.Common;
using Nop.Services.Events;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Events;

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

    public async Task HandleEventAsync(EntityUpdatedEvent<Category> eventMessage)
    {
        var category = eventMessage.Entity;
        var request = _httpContextAccessor.HttpContext?.Request;
        // In ASP.NET Core, reading Request.Form on a non-form request throws, so the content type
        // is checked first. Updates without an HttpContext stop here too.
        if (request == null || !request.HasFormContentType)
        {
            return;
        }
        var form = request.Form;

        if (form.TryGetValue(ZboziCzXMLFeedDefaults.ZboziCzProductCategoryAttributeName, out var title))
        {
            await _genericAttributeService.SaveAttributeAsync(
                category,
                ZboziCzXMLFeedDefaults.ZboziCzCategoryCategoryAttributeName,
                title.ToString());
        }
    }
}
