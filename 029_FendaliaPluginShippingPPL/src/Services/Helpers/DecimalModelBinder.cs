/*
 * Binds decimal request values whether they use a comma or a dot. Every comma is turned into a dot
 * before parsing with the invariant culture, so "12,5" and "12.5" both bind to 12.5. Unparseable
 * text adds a model-state error, and a missing or empty value leaves the result unset.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Globalization;

namespace Fendalia.Plugin.Shipping.PPL.Services.Helpers;

public class DecimalModelBinder : IModelBinder
{
    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        var val = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
        if (val != ValueProviderResult.None && !string.IsNullOrEmpty(val.FirstValue))
        {
            // A value such as "1.234,5" becomes "1.234.5" and does not parse.
            if (decimal.TryParse(val.FirstValue.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out var d))
            {
                bindingContext.Result = ModelBindingResult.Success(d);
                return Task.CompletedTask;
            }
            bindingContext.ModelState.TryAddModelError(bindingContext.ModelName, "Invalid decimal format.");
        }

        return Task.CompletedTask;
    }
}
