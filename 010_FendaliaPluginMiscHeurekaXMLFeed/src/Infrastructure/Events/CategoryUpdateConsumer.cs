/*
 * Saves Heureka settings onto a category whenever the category is updated. It reads the current
 * HTTP request's form and stores the posted Heureka category value and the disable-in-feed flag as
 * generic attributes on the updated category. Nothing is saved when there is no HTTP context or
 * the request does not carry form content.
 */
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Models;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Events;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure.Events;

public class CategoryUpdateConsumer : IConsumer<global::Nop.Core.Events.EntityUpdatedEvent<Category>>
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
    
    public async Task HandleEventAsync(global::Nop.Core.Events.EntityUpdatedEvent<Category> eventMessage)
    {
        Category category = eventMessage.Entity;
        
        var request = _httpContextAccessor.HttpContext?.Request;
        // HasFormContentType is checked first because reading Request.Form on a request without
        // form content throws in ASP.NET Core.
        var form = request != null && request.HasFormContentType ? request.Form : null;
        if (form == null)
        {
            return;
        }
        
        if (form.TryGetValue(HeurekaXMLFeedDefaults.HeurekaCategoryCategoryAttributeName, out var heurekaCategory))
        {
            // StringValues.ToString joins several posted values with commas. A single select value
            // is stored as is.
            await _genericAttributeService.SaveAttributeAsync(category, HeurekaXMLFeedDefaults.HeurekaCategoryCategoryAttributeName, heurekaCategory.ToString());
        }
        
        // Checkboxes post nothing when unchecked, so a missing key means false, but only on a form
        // that carries the Heureka fields; other forms keep the stored flag.
        if (form.ContainsKey(HeurekaXMLFeedDefaults.HeurekaCategoryCategoryAttributeName))
        {
            // Only the key's presence counts. A checked box posts the field, and its value is
            // never read.
            bool heurekaCategoryDisableInFeed = form.ContainsKey(HeurekaXMLFeedDefaults.HeurekaCategoryDisableInFeedAttributeName);
            await _genericAttributeService.SaveAttributeAsync(category,
                HeurekaXMLFeedDefaults.HeurekaCategoryDisableInFeedAttributeName,
                heurekaCategoryDisableInFeed);
        }
    }
}
