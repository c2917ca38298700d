/*
 * Binds decimals written with either a comma or a dot as separator, parsing them independently of
 * the request culture.
 */
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Settings;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Globalization;

namespace Fendalia.Plugin.Shipping.DPD.Services.Helpers
{

    public class DecimalModelBinder : IModelBinder
    {
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            var valueResult = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
            if (valueResult != ValueProviderResult.None && !string.IsNullOrEmpty(valueResult.FirstValue))
            {
                // Commas become dots before an invariant-culture parse, so "12,5" and "12.5" both
                // bind to 12.5.
                var value = valueResult.FirstValue.Replace(",", ".");
                if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal result))
                {
                    bindingContext.Result = ModelBindingResult.Success(result);
                    return Task.CompletedTask;
                }
                else
                {
                    bindingContext.ModelState.TryAddModelError(bindingContext.ModelName, "Invalid decimal format.");
                }
            }
            // With no submitted value the result stays unset and no error is added; after a failed
            // parse only the model error is left.
            return Task.CompletedTask;
        }
    }
}
