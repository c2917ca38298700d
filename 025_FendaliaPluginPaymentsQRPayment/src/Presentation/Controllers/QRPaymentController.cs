using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Fendalia.Plugin.Payments.QRPayment.Infrastructure;
using Fendalia.Plugin.Payments.QRPayment.Presentation.Models;
using Fendalia.Plugin.Payments.QRPayment.Services.Interfaces;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Payments.QRPayment.Presentation.Controllers;

[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class QRPaymentController : BasePluginController
{
    private readonly IQRPaymentService _qrPaymentService;
    private readonly INotificationService _notificationService;
    private readonly ILocalizationService _localizationService;

    public QRPaymentController(IQRPaymentService qrPaymentService,
        INotificationService notificationService,
        ILocalizationService localizationService)
    {
        _qrPaymentService = qrPaymentService;
        _notificationService = notificationService;
        _localizationService = localizationService;
    }

    public async Task<IActionResult> Configure()
    {
        var model = await _qrPaymentService.PrepareConfigurationModelAsync();
        return View($"~{QRPaymentDefaults.PluginPath}Presentation/Views/Configure.cshtml", model);
    }

    /// <summary>
    /// Both the invalid and saved paths rebuild the model from stored settings, so unsaved input is
    /// not echoed back.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        if (!ModelState.IsValid)
            return await Configure();

        // Persist before notifying so the success message only follows a completed save.
        await _qrPaymentService.SaveConfigurationAsync(model);

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        return await Configure();
    }
}
