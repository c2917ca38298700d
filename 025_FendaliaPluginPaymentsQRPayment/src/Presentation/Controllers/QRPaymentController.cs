/*
 * Serves the admin configuration page for the QR payment method, restricted to the admin area and
 * checking antiforgery tokens on posts. Both actions hand model preparation and saving to
 * IQRPaymentService and render the view from the plugin's folder.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Fendalia.Plugin.Payments.QRPayment.Infrastructure;
using Fendalia.Plugin.Payments.QRPayment.Presentation.Models;
using Fendalia.Plugin.Payments.QRPayment.Services.Interfaces;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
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
    private readonly IPermissionService _permissionService;

    public QRPaymentController(IQRPaymentService qrPaymentService,
        INotificationService notificationService,
        ILocalizationService localizationService,
        IPermissionService permissionService)
    {
        _qrPaymentService = qrPaymentService;
        _notificationService = notificationService;
        _localizationService = localizationService;
        _permissionService = permissionService;
    }

    public async Task<IActionResult> Configure()
    {
        var model = await _qrPaymentService.PrepareConfigurationModelAsync();
        // The view path is rooted at the plugin folder, giving
        // ~/Plugins/Fendalia.Plugin.Payments.QRPayment/Presentation/Views/Configure.cshtml.
        return View($"~{QRPaymentDefaults.PluginPath}Presentation/Views/Configure.cshtml", model);
    }

    /// <summary>
    /// A post first requires the manage-payment-methods permission. An invalid model skips saving
    /// and re-renders the page from a freshly prepared model. A successful save shows a localized
    /// confirmation, then re-renders the page the same way.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PAYMENT_METHODS))
            return AccessDeniedView();

        if (!ModelState.IsValid)
            return await Configure();

        await _qrPaymentService.SaveConfigurationAsync(model);

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        return await Configure();
    }
}
