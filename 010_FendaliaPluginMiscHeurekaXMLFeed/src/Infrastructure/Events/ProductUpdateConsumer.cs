/*
 * Saves Heureka settings onto a product whenever the product is updated. It reads the posted form
 * of the current request and stores three generic attributes on the product: the Heureka category
 * value, the bazaar flag and the disable-in-feed flag. It does nothing without an HTTP context or
 * form content. It sets the flags only when the form also carries the Heureka category field.
 */
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Models;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Events;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure.Events;

public class ProductUpdateConsumer : IConsumer<global::Nop.Core.Events.EntityUpdatedEvent<Product>>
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
    
    public async Task HandleEventAsync(global::Nop.Core.Events.EntityUpdatedEvent<Product> eventMessage)
    {
        Product product = eventMessage.Entity;
        
        var request = _httpContextAccessor.HttpContext?.Request;
        // The content-type check prevents the exception ASP.NET Core throws when Request.Form is
        // read on a non-form request.
        var form = request != null && request.HasFormContentType ? request.Form : null;
        if (form == null)
        {
            return;
        }
        
        if (form.TryGetValue(HeurekaXMLFeedDefaults.HeurekaProductCategoryAttributeName, out var heurekaCategory))
        {
            // The category is stored as a string, and StringValues.ToString comma-joins multiple
            // values.
            await _genericAttributeService.SaveAttributeAsync(product, HeurekaXMLFeedDefaults.HeurekaProductCategoryAttributeName, heurekaCategory.ToString());
        }
        
        // Unchecked checkboxes are not posted, so the flags are read only from a form that carries
        // the Heureka fields; other forms that update the product keep the stored flags.
        if (!form.ContainsKey(HeurekaXMLFeedDefaults.HeurekaProductCategoryAttributeName))
        {
            return;
        }
        
        // Presence alone means checked. For example, a form with HeurekaCategory but no
        // HeurekaProductBazar key saves the bazaar flag as false.
        bool heurekaProductBazar = form.ContainsKey(HeurekaXMLFeedDefaults.HeurekaProductBazarAttributeName);
        await _genericAttributeService.SaveAttributeAsync(product,
            HeurekaXMLFeedDefaults.HeurekaProductBazarAttributeName,
            heurekaProductBazar);
        
        // This flag follows the same presence rule as the bazaar flag, so an unchecked box stores
        // false rather than keeping the old value.
        bool heurekaProductDisableInFeed = form.ContainsKey(HeurekaXMLFeedDefaults.HeurekaProductDisableInFeedAttributeName);
        await _genericAttributeService.SaveAttributeAsync(product,
            HeurekaXMLFeedDefaults.HeurekaProductDisableInFeedAttributeName,
            heurekaProductDisableInFeed);
    }
}
