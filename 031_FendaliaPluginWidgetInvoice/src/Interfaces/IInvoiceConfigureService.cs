using Fendalia.Plugin.Widget.Invoice.Models;

namespace Fendalia.Plugin.Widget.Invoice.Interfaces;

/// <summary>
/// Provides configuration helpers for the invoice administration and storefront views.
/// </summary>
public interface IInvoiceConfigureService
{
    /// <summary>
    /// Prepares dropdown data, statuses, and any other view resources needed for the configuration form.
    /// </summary>
    /// <returns>A task that resolves to the prepared <see cref="ConfigurationModel"/>.</returns>

    Task<ConfigurationModel> PrepareConfigurationModelAsync();

    /// <summary>
    /// Persists the provided configuration model to plugin settings.
    /// </summary>
    /// <param name="model">Model submitted from the configuration form.</param>
    /// <returns>A task that completes when the settings have been stored.</returns>

    Task SaveConfigurationAsync(ConfigurationModel model);
}
