using Fendalia.Plugin.Payments.QRPayment.Presentation.Models;

namespace Fendalia.Plugin.Payments.QRPayment.Services.Interfaces;

/// <summary>
/// QRPayment service interface
/// </summary>
public interface IQRPaymentService
{

    /// <summary>
    /// Prepare configuration model
    /// </summary>
    Task<ConfigurationModel> PrepareConfigurationModelAsync();

    /// <summary>
    /// Save settings
    /// </summary>
    Task SaveConfigurationAsync(ConfigurationModel model);

}
