/*
 * Serves the admin page for the Comgate payment settings. The GET action loads ComgateSettings for
 * the active store scope into a ConfigurationModel, adds per-store override flags, and renders the
 * plugin's Configure view. The POST action copies the form back into the settings and saves each
 * property with its override flag. It then clears the settings cache once and reruns the GET
 * action to show what was stored. ParseResponseAsync is a separate helper that turns an
 * ampersand-delimited key=value response into a PaymentResponse.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Payments.Comgate.Infrastructure;
using Fendalia.Plugin.Payments.Comgate.Infrastructure.Settings;
using Fendalia.Plugin.Payments.Comgate.Presentation.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;


namespace Fendalia.Plugin.Payments.Comgate.Presentation.Controllers.Admin;

/// <summary>
/// Only admin users reach these actions, and unsafe requests such as the POST must carry a valid
/// antiforgery token. The permission check inside each action is a second gate on managing payment
/// methods.
/// </summary>
[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class ComgateController : BasePluginController
{

    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IPermissionService _permissionService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    public ComgateController(

        ILocalizationService localizationService,
        INotificationService notificationService,
        IPermissionService permissionService,
        ISettingService settingService,
        IStoreContext storeContext

    )
    {
        _localizationService = localizationService;
        _notificationService = notificationService;
        _permissionService = permissionService;
        _settingService = settingService;
        _storeContext = storeContext;
    }

    /// <summary>
    /// Both actions end by running this one, so the page always shows values read back from storage
    /// rather than the raw form input.
    /// </summary>
    public async Task<IActionResult> Configure()
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PAYMENT_METHODS))
            return AccessDeniedView();

		//load settings for a chosen store scope
		var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // With a store id, LoadSettingAsync gives each property's store-specific value where one
        // exists and the shared value otherwise. With scope 0 it gives only the shared values.
        var myPluginSettings = await _settingService.LoadSettingAsync<ComgateSettings>(storeScope);

        var  model = new ConfigurationModel
        {
            Identifier = myPluginSettings.Identifier,
            ActiveStoreScopeConfiguration = storeScope,
            Secret = myPluginSettings.Secret,
            Url = myPluginSettings.Url,
            IsTest = myPluginSettings.IsTest,
            UrlPaid = myPluginSettings.UrlPaid,
            UrlCancelled = myPluginSettings.UrlCancelled,
            UrlPending = myPluginSettings.UrlPending,
            UrlResult = myPluginSettings.UrlResult,
            MethodDescription = myPluginSettings.MethodDescription,
            CancelledText = myPluginSettings.CancelledText,
            PendingText = myPluginSettings.PendingText,
            CancelledTitle = myPluginSettings.CancelledTitle,
            PendingTitle = myPluginSettings.PendingTitle,
            SkipInfo = myPluginSettings.SkipInfo,
        };

		// Scope 0 means all stores, where nothing can be overridden, so the override checkboxes
		// are only filled when a single store is selected. For example, with scope 2 and a Secret
		// stored for store 2, Secret_OverrideForStore becomes true.
		if (storeScope > 0)
		{
			model.Identifier_OverrideForStore = await _settingService.SettingExistsAsync(myPluginSettings, x => x.Identifier, storeScope);
            model.Secret_OverrideForStore = await _settingService.SettingExistsAsync(myPluginSettings, x => x.Secret, storeScope);
            model.Url_OverrideForStore = await _settingService.SettingExistsAsync(myPluginSettings, x => x.Url, storeScope);
            model.IsTest_OverrideForStore = await _settingService.SettingExistsAsync(myPluginSettings, x => x.IsTest, storeScope);
            model.UrlPaid_OverrideForStore = await _settingService.SettingExistsAsync(myPluginSettings, x => x.UrlPaid, storeScope);
            model.UrlCancelled_OverrideForStore = await _settingService.SettingExistsAsync(myPluginSettings, x => x.UrlCancelled, storeScope);
            model.UrlPending_OverrideForStore = await _settingService.SettingExistsAsync(myPluginSettings, x => x.UrlPending, storeScope);
            model.UrlResult_OverrideForStore = await _settingService.SettingExistsAsync(myPluginSettings, x => x.UrlResult, storeScope);
            model.MethodDescription_OverrideForStore = await _settingService.SettingExistsAsync(myPluginSettings, x => x.MethodDescription, storeScope);
            model.CancelledText_OverrideForStore = await _settingService.SettingExistsAsync(myPluginSettings, x => x.CancelledText, storeScope);
            model.PendingText_OverrideForStore = await _settingService.SettingExistsAsync(myPluginSettings, x => x.PendingText, storeScope);
            model.CancelledTitle_OverrideForStore = await _settingService.SettingExistsAsync(myPluginSettings, x => x.CancelledTitle, storeScope);
            model.PendingTitle_OverrideForStore = await _settingService.SettingExistsAsync(myPluginSettings, x => x.PendingTitle, storeScope);
            model.SkipInfo_OverrideForStore = await _settingService.SettingExistsAsync(myPluginSettings, x => x.SkipInfo, storeScope);
            }

        // The view is found by a full virtual path built from PluginPath, so renaming the plugin
        // folder or moving the Views folder breaks this page.
        return View("~" + ComgateDefaults.PluginPath + "Presentation/Views/Admin/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PAYMENT_METHODS))
            return AccessDeniedView();

        // On invalid input nothing is saved and the GET action is rerun, which reloads the stored
        // settings, so the posted values are not shown back.
        if (!ModelState.IsValid)
        {
            // The returned result comes from the GET action, which repeats its own permission
            // check and reloads settings for the current scope.
            return await Configure();
        }


		//load settings for a chosen store scope.
		var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // The scope is read again from the store context rather than taken from the model's
        // ActiveStoreScopeConfiguration, so the save goes to the scope the admin currently has
        // selected.
        var myPluginSettings = await _settingService.LoadSettingAsync<ComgateSettings>(storeScope);

        //set values of the settings object.
        myPluginSettings.Identifier = model.Identifier;
        myPluginSettings.Secret = model.Secret;
        myPluginSettings.Url = model.Url;
        myPluginSettings.IsTest = model.IsTest;
        myPluginSettings.UrlPaid = model.UrlPaid;
        myPluginSettings.UrlCancelled = model.UrlCancelled;
        myPluginSettings.UrlPending = model.UrlPending;
        myPluginSettings.UrlResult = model.UrlResult;
        myPluginSettings.MethodDescription = model.MethodDescription;
        myPluginSettings.CancelledText = model.CancelledText;
        myPluginSettings.PendingText = model.PendingText;
        myPluginSettings.CancelledTitle = model.CancelledTitle;
        myPluginSettings.PendingTitle = model.PendingTitle;
        myPluginSettings.SkipInfo = model.SkipInfo;

       

        // Each save passes clearCache false. For a single store, a property whose override box is
        // unchecked has its store-level value removed, so that store inherits the shared value.
        // Under scope 0 the shared value is written. The cache is cleared once, after all fourteen
        // saves; clearing before the last save could let later reads see old values.
        await _settingService.SaveSettingOverridablePerStoreAsync(myPluginSettings, x => x.Identifier, model.Identifier_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(myPluginSettings, x => x.Secret, model.Secret_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(myPluginSettings, x => x.Url, model.Url_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(myPluginSettings, x => x.IsTest, model.IsTest_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(myPluginSettings, x => x.UrlPaid, model.UrlPaid_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(myPluginSettings, x => x.UrlCancelled, model.UrlCancelled_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(myPluginSettings, x => x.UrlPending, model.UrlPending_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(myPluginSettings, x => x.UrlResult, model.UrlResult_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(myPluginSettings, x => x.MethodDescription, model.MethodDescription_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(myPluginSettings, x => x.CancelledText, model.CancelledText_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(myPluginSettings, x => x.PendingText, model.PendingText_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(myPluginSettings, x => x.CancelledTitle, model.CancelledTitle_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(myPluginSettings, x => x.PendingTitle, model.PendingTitle_OverrideForStore, storeScope, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(myPluginSettings, x => x.SkipInfo, model.SkipInfo_OverrideForStore, storeScope, false);


        //now clear settings cache
        await _settingService.ClearCacheAsync();

        // The notification is queued before the GET action runs, so it appears on the page that
        // action renders.
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        // Rerunning the GET action re-renders the page directly instead of redirecting, so the
        // response to the POST is the configuration view itself.
        return await Configure();
    }

    /// <summary>
    /// Splits the text on '&amp;' and each part on '=', then fills PaymentResponse by key. For
    /// example, "code=0&amp;message=OK&amp;transId=T1&amp;redirect=a%2Fb" gives Code 0, Message
    /// "OK", TransId "T1" and Redirect "a/b". An empty string yields one empty part, which is
    /// skipped, so all defaults are returned. A null argument throws NullReferenceException at the
    /// Split call.
    /// </summary>
    public async Task<PaymentResponse> ParseResponseAsync(string responseContent)
    {
        var paymentResponse = new PaymentResponse();

        // rozdělení odpovědi na jednotlivé části
        var parts = responseContent.Split('&');

        foreach (var part in parts)
        {
            var keyValue = part.Split('=');
            // A part with no '=' or with more than one, such as a value holding an unencoded '=',
            // is dropped entirely.
            if (keyValue.Length == 2)
            {
                var key = keyValue[0];
                var value = keyValue[1];

                // Unknown keys are ignored and a repeated key overwrites the earlier value. Only
                // redirect is URL-decoded, so message and transId keep any percent-escapes.
                switch (key)
                {
                    case "code":
                        // int.Parse throws FormatException for a non-numeric code, which ends the
                        // whole parse with no result.
                        paymentResponse.Code = int.Parse(value);
                        break;
                    case "message":
                        paymentResponse.Message = value;
                        break;
                    case "transId":
                        paymentResponse.TransId = value;
                        break;
                    case "redirect":
                        paymentResponse.Redirect = Uri.UnescapeDataString(value);
                        break;
                }
            }
        }

        // All the work is synchronous; Task.FromResult only wraps the finished object to fit the
        // async signature.
        return await Task.FromResult(paymentResponse);
    }

    /// <summary>
    /// A key absent from the response leaves its property at the default: Code reads 0 and the
    /// strings stay null.
    /// </summary>
    public class PaymentResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string TransId { get; set; }
        public string Redirect { get; set; }
    }
}
