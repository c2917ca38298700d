/*
 * Serves the admin page that edits the POP3 payment-email settings. The GET action loads the
 * settings for the active store scope and copies them into ConfigurationModel, and for a single
 * store it marks which fields have store-specific values. The POST action copies the form into the
 * loaded settings, saves each field with per-store override handling, clears the cache once and
 * shows a success notice. It then calls the GET action again, and only admins with a valid
 * antiforgery token can post.
 */
using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.Settings;
using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Presentation.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Presentation.Controllers.Admin
{
    [AuthorizeAdmin]
    [Area(AreaNames.ADMIN)]
    [AutoValidateAntiforgeryToken]
    public class PaymentEmailConfirmationController : BasePluginController
    {
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;

        public PaymentEmailConfirmationController(ISettingService settingService, IStoreContext storeContext,
            ILocalizationService localizationService, INotificationService notificationService)
        {
            _settingService = settingService;
            _storeContext = storeContext;
            _localizationService = localizationService;
            _notificationService = notificationService;
        }

        public async Task<IActionResult> Configure()
        {
            // Scope 0 means the shared values for all stores, and a positive value is the id of
            // one store. Loading with a store id gives that store's own values where they exist
            // and shared values elsewhere.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            var settings = await _settingService.LoadSettingAsync<PaymentEmailConfirmationSettings>(storeScope);

            var model = new ConfigurationModel
            {
                ActiveStoreScopeConfiguration = storeScope,
                Pop3EmailServer = settings.Pop3EmailServer,
                Pop3Port = settings.Pop3Port,
                Pop3Username = settings.Pop3Username,
                Pop3Password = settings.Pop3Password,
                LoggingEmail = settings.LoggingEmail,
                SubjectFilter = settings.SubjectFilter,
                UseSSL = settings.UseSSL
            };

            // Override flags only matter for a single store, so with scope 0 they stay false. With
            // scope 2, for example, a flag is true only when store 2 has its own stored value for
            // that key.
            if (storeScope > 0)
            {
                model.Pop3EmailServer_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Pop3EmailServer, storeScope);
                model.Pop3Port_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Pop3Port, storeScope);
                model.Pop3Username_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Pop3Username, storeScope);
                model.Pop3Password_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Pop3Password, storeScope);
                model.LoggingEmail_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.LoggingEmail, storeScope);
                model.SubjectFilter_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SubjectFilter, storeScope);
                model.UseSSL_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.UseSSL, storeScope);
            }

            return View("~/Plugins/Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna/Presentation/Views/Configure.cshtml", model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            // An invalid post re-runs the GET action, which reloads the stored settings, so the
            // form shows those values rather than the rejected input.
            if (!ModelState.IsValid)
            {
                return await Configure();
            }

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            var settings = await _settingService.LoadSettingAsync<PaymentEmailConfirmationSettings>(storeScope);

            // The form values are copied into the loaded object because each save below reads its
            // value from it through the selector.
            settings.Pop3EmailServer = model.Pop3EmailServer;
            settings.Pop3Port = model.Pop3Port;
            settings.Pop3Username = model.Pop3Username;
            settings.Pop3Password = model.Pop3Password;
            settings.LoggingEmail = model.LoggingEmail;
            settings.SubjectFilter = model.SubjectFilter;
            settings.UseSSL = model.UseSSL;

            // If the override box is ticked or the scope is 0, the value is saved for that scope.
            // Otherwise the store-specific value is deleted and the store falls back to the shared
            // one, so scope 2 with Pop3Port_OverrideForStore false removes store 2's port. The
            // final false skips clearing the cache on each call.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Pop3EmailServer, model.Pop3EmailServer_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Pop3Port, model.Pop3Port_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Pop3Username, model.Pop3Username_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Pop3Password, model.Pop3Password_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.LoggingEmail, model.LoggingEmail_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SubjectFilter, model.SubjectFilter_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UseSSL, model.UseSSL_OverrideForStore, storeScope, false);

            // The cache is cleared once after all seven saves, so later loads see the new values.
            await _settingService.ClearCacheAsync();

            var locale = await _localizationService.GetResourceAsync("Admin.Plugins.Saved");
            _notificationService.SuccessNotification(locale);

            // Rebuilding the page through the GET action reloads the settings from storage instead
            // of echoing back the posted model.
            return await Configure();
        }
    }
}
