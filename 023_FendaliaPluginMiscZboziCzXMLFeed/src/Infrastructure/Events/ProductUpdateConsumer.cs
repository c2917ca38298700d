/*
 * Stores the Zbozi.cz category chosen on the product admin form as a generic attribute of the
 * updated product. On each product update event the handler takes the current request's form. When
 * that form contains the field named by ZboziCzProductCategoryAttributeName, the value is saved
 * under that same key, so the form field and the stored attribute share one name.
 */
using Microsoft.AspNetCore.Http;
using Nop.Core.Events;
using Nop.Core.Domain.Catalog;
using Nop.Services.Common;
using Nop.Services.Events;
using Nop.Core;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.Events;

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

    public async System.Threading.Tasks.Task HandleEventAsync(EntityUpdatedEvent<Product> eventMessage)
    {
        var product = eventMessage.Entity;
        // Null outside an HTTP request or on a request without a form, so updates made there change
        // nothing here.
        var request = _httpContextAccessor.HttpContext?.Request;
        var form = request != null && request.HasFormContentType ? request.Form : null;

        if (form == null)
            return;

        // With no such field nothing is written, so a category saved earlier stays as it was.
        if (form.TryGetValue(ZboziCzXMLFeedDefaults.ZboziCzProductCategoryAttributeName, out var zboziSelected))
        {
            await _genericAttributeService
                .SaveAttributeAsync(product, ZboziCzXMLFeedDefaults.ZboziCzProductCategoryAttributeName,
                    zboziSelected.ToString());
        }
    }
}
