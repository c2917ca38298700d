/*
 * Binds a decimal from the first submitted string for a field. It accepts a comma as the decimal
 * separator by turning it into a dot and then parsing with invariant culture, so the result does
 * not depend on the server's culture.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Localization;
using Nop.Services.Shipping;
using System.Globalization;
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Helpers;

public class DecimalModelBinder : IModelBinder
{
    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        var valueProviderResult = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
        // A missing or empty value leaves Result unset and adds no model error.
        if (valueProviderResult != ValueProviderResult.None && !string.IsNullOrEmpty(valueProviderResult.FirstValue))
        {
            // Every comma becomes a dot, so "12,5" parses as 12.5, but "1.234,5" becomes "1.234.5"
            // and fails to parse.
            var inputValue = valueProviderResult.FirstValue.Replace(",", ".");
            if (decimal.TryParse(inputValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedValue))
            {
                bindingContext.Result = ModelBindingResult.Success(parsedValue);
                return Task.CompletedTask;
            }
            // This is reached only for non-empty text that does not parse, and Result stays unset.
            bindingContext.ModelState.TryAddModelError(bindingContext.ModelName, "Invalid decimal format.");
        }
        return Task.CompletedTask;
    }
}
