/*
 * Binds decimals by turning every comma into a dot and parsing with the invariant culture, so
 * "12,5" and "12.5" both bind as 12.5m. Text that does not parse adds a model-state error. Input
 * that is missing or empty leaves the result unset.
 */
using System.Globalization;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Fendalia.Nop.Shipping.Helpers
{
    /// <summary>
    /// Custom model binder for decimal values. Handles both comma and dot as decimal separators.
    /// </summary>
    public class DecimalModelBinder : IModelBinder
    {
        /// <inheritdoc />
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            var valueProviderResult = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
            if (valueProviderResult != ValueProviderResult.None &&
                !string.IsNullOrEmpty(valueProviderResult.FirstValue))
            {
                // NumberStyles.Any also accepts signs, currency symbols and exponents. Because
                // every comma becomes a dot, "1,234.5" turns into "1.234.5" and fails to parse.
                if (decimal.TryParse(
                        valueProviderResult.FirstValue.Replace(",", "."),
                        NumberStyles.Any,
                        CultureInfo.InvariantCulture,
                        out var value))
                {
                    bindingContext.Result = ModelBindingResult.Success(value);
                    return Task.CompletedTask;
                }
                bindingContext.ModelState.TryAddModelError(bindingContext.ModelName, "Invalid decimal format.");
            }
            return Task.CompletedTask;
        }
    }
}
