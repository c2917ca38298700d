/*
 * Installs and removes the plugin in nopCommerce. Install registers or updates a background task
 * that runs every 15 minutes, stores starting settings, creates the notification email template
 * and adds localized strings. Uninstall deletes the settings and the template. The admin
 * configuration address is built from the store location.
 */
using Fendalia.Nop.Utils;
using Nop.Services.Common;
using Nop.Services.Plugins;
using Nop.Services.Configuration;
using Nop.Core;
using Nop.Services.ScheduleTasks;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Services.Localization;
using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.Settings;
using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.Data.Mapping;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.PluginStartup
{
    public class PaymentEmailConfirmationPlugin : BasePlugin, IMiscPlugin
    {
        private readonly ISettingService _settingService;
        private readonly IWebHelper _webHelper;
        private readonly IScheduleTaskService _scheduleTaskService;
        private readonly ILocalizationService _localizationService;
        private readonly ILanguageService _languageService;
        private readonly MessageTemplateManager _messageTemplateManager;

        public PaymentEmailConfirmationPlugin(ISettingService settingService, IWebHelper webHelper, IScheduleTaskService scheduleTaskService,
            ILocalizationService localizationService, ILanguageService languageService, MessageTemplateManager messageTemplateManager)
        {
            _settingService = settingService;
            _webHelper = webHelper;
            _scheduleTaskService = scheduleTaskService;
            _localizationService = localizationService;
            _languageService = languageService;
            _messageTemplateManager = messageTemplateManager;
        }

        /// <summary>
        /// The task is looked up by the type string from PaymentEmailConfirmationDefaults, so
        /// running install again reuses the existing row instead of adding a second one.
        /// </summary>
        public override async Task InstallAsync()
        {
            var task = await _scheduleTaskService.GetTaskByTypeAsync(PaymentEmailConfirmationDefaults.ScheduledTaskType);

            if (task == null)
            {
                // StopOnError is false, so a failing run does not disable the schedule for later
                // runs.
                task = new ScheduleTask
                {
                    Name = "Payment Email Confirmation Processor",
                    Seconds = 60 * 15, // 15 minutes
                    Type = PaymentEmailConfirmationDefaults.ScheduledTaskType,
                    Enabled = true,
                    StopOnError = false
                };

                await _scheduleTaskService.InsertTaskAsync(task);
            }
            else
            {
                // Update existing task
                task.Seconds = 60 * 15;
                await _scheduleTaskService.UpdateTaskAsync(task);
            }

            // A fresh settings object holds null strings, port 0 and SSL off, and these values are
            // what gets saved, replacing any earlier stored ones.
            var settings = new PaymentEmailConfirmationSettings();

            await _settingService.SaveSettingAsync(settings);

            await _messageTemplateManager.InsertOrUpdateTemplateAsync();

            await LocalizationHelper.AddOrUpdateLocalizationAsync<PaymentEmailConfirmationPlugin>(_localizationService, _languageService);

            // The base install is called last, once the task, settings, template and resources
            // exist.
            await base.InstallAsync();
        }

        public override string GetConfigurationPageUrl()
        {
            // The relative admin path is appended to the store location and leads to the Configure
            // action of PaymentEmailConfirmationController.
            return _webHelper.GetStoreLocation() + "Admin/PaymentEmailConfirmation/Configure";
        }

        public override async Task UninstallAsync()
        {
            // The settings are removed first, then the template, and only then does the base
            // uninstall run.
            await _settingService.DeleteSettingAsync<PaymentEmailConfirmationSettings>();
            await _messageTemplateManager.DeleteTemplateAsync();

            await base.UninstallAsync();
        }
    }
}
