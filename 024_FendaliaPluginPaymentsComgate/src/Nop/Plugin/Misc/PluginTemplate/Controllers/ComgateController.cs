/*
 * Admin page for editing the plugin's settings per store scope, plus a helper that parses a
 * URL-encoded gateway reply. The GET Configure action loads the settings for the active scope into
 * a ConfigurationModel. When a single store is chosen, it also sets an override flag for each
 * field that has a store-specific value. The POST Configure action copies the posted fields back,
 * saves each one with its override flag, clears the settings cache once, and reuses the GET action
 * to show the saved state. ParseResponseAsync splits an ampersand-separated key=value string into
 * a PaymentResponse and does not touch the settings.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Fendalia.Plugin.Payments.Comgate.Models;


using Microsoft.AspNetCore.Http;

using IWebHelper = Nop.Core.IWebHelper;
using Fendalia.Plugin.Payments.Comgate;

namespace Nop.Plugin.Misc.PluginTemplate.Controllers
{
    /// <summary>
    /// The antiforgery filter checks the token on the POST form, and AuthorizeAdmin with the admin
    /// area limits both actions to the admin side.
    /// </summary>
    [AutoValidateAntiforgeryToken]
    [AuthorizeAdmin]
    [Area(AreaNames.ADMIN)]
    public class ComgateController : BasePluginController
    {
        #region Fiels

        /// <summary>
        /// These services are injected by the container and stored unchanged for the actions below.
        /// </summary>
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IPermissionService _permissionService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        #endregion

        #region Ctor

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
        #endregion

        #region Methods

        /// <summary>
        /// Builds the form model; the POST action also calls this after saving or after a failed
        /// validation.
        /// </summary>
        public async Task<IActionResult> Configure()
        {
            // The same permission check guards both actions, so a user without payment-method
            // rights never reaches the settings.
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PAYMENT_METHODS))
                return AccessDeniedView();

            // Zero means the all-stores scope; a positive value is the store chosen in the admin
            // scope selector.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // For a specific store, the loaded object has store values where they exist and shared
            // values for the rest.
            var myPluginSettings = await _settingService.LoadSettingAsync<ComgateSettings>(storeScope);


            var model = new ConfigurationModel()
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
                SkipInfo = myPluginSettings.SkipInfo
            };

            // Override flags only make sense for a specific store, so at scope 0 they stay false.
            if (storeScope > 0)
            {
                // Each flag is true only if this field has its own row for the store, which the
                // view uses to tick the override checkbox.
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

            // The view path comes from PluginPath, so the view file must sit under that folder in
            // the deployed plugin.
            return View($"~{ComgateDefaults.PluginPath}Views/Configure.cshtml", model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PAYMENT_METHODS))
                return AccessDeniedView();

            // An invalid post re-renders from the stored settings, so the user's unsaved edits are
            // not shown back.
            if (!ModelState.IsValid)
                return await Configure();

            //load settings for a chosen store scope
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // The settings are loaded again rather than built from the model, so values already
            // stored for other scopes stay in the object.
            var myPluginSettings = await _settingService.LoadSettingAsync<ComgateSettings>(storeScope);

            // All fields are copied first, because each save call below reads the value from this
            // object through the property selector.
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

            // With a store scope and the override flag off, nopCommerce removes the store-specific
            // value so the shared one applies. The last argument false skips the per-call cache
            // clear, which is done once after all saves.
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
            // The success notice is shown after the cache clear, so the following GET already
            // reads the new values.
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

            return await Configure();
        }

        public async Task<PaymentResponse> ParseResponseAsync(string responseContent)
        {
            var paymentResponse = new PaymentResponse();

            // A null string throws here; an empty string yields one empty piece that fails the
            // pair check, so all fields keep their defaults.
            var pairs = responseContent.Split('&');
            foreach (var pair in pairs)
            {
                var keyValue = pair.Split('=');
                // Pieces without '=' or with more than one '=' are dropped whole, so a value
                // containing a raw '=' is lost.
                if (keyValue.Length == 2)
                {
                    var key = keyValue[0];
                    var value = keyValue[1];
                    switch (key)
                    {
                        case "code":
                            // A code value that is not an integer makes int.Parse throw, which
                            // aborts parsing of the remaining pairs.
                            paymentResponse.Code = int.Parse(value);
                            break;
                        case "message":
                            // Message and transId are kept as received, still URL-encoded; only
                            // redirect is unescaped.
                            paymentResponse.Message = value;
                            break;
                        case "transId":
                            paymentResponse.TransId = value;
                            break;
                        case "redirect":
                            // UnescapeDataString turns %XX sequences into characters but leaves
                            // '+' as a plus sign.
                            paymentResponse.Redirect = Uri.UnescapeDataString(value);
                            break;
                    }
                }
            }

            // The work is synchronous; Task.FromResult only wraps the result to match the async
            // signature.
            return await Task.FromResult(paymentResponse);
        }





        #endregion
        #region Classes
        /// <summary>
        /// Holds the parsed reply fields; Code stays 0 and the strings stay null when their keys
        /// are absent.
        /// </summary>
        public class PaymentResponse
        {
            public int Code { get; set; }
            public string Message { get; set; }
            public string TransId { get; set; }
            public string Redirect { get; set; }
        }
        #endregion
    }


}
