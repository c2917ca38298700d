/*
 * Binds decimal form values whether a comma or a dot is the decimal separator, by turning commas
 * into dots and parsing with the invariant culture.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.Packeta.Helpers;

public class DecimalModelBinder : IModelBinder
{
    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        var valueProviderResult = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);

        if (valueProviderResult != ValueProviderResult.None)
        {
            // Nahradíme čárku tečkou a převedeme invariantní kulturou
            var stringValue = valueProviderResult.FirstValue;
            if (!string.IsNullOrEmpty(stringValue))
            {
                // For example, "12,5" becomes "12.5" and parses to 12.5, while "1.234,5" becomes
                // "1.234.5" and fails to parse.
                stringValue = stringValue.Replace(",", ".");
                
                if (decimal.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal decimalValue))
                {
                    bindingContext.Result = ModelBindingResult.Success(decimalValue);
                    return Task.CompletedTask;
                }
                else
                {
                    // Unparsable text adds a model error and leaves Result unset, and a missing or
                    // empty value leaves Result unset without adding an error.
                    bindingContext.ModelState.TryAddModelError(bindingContext.ModelName, "Invalid decimal format.");
                }
            }
        }

        return Task.CompletedTask;
    }
}
