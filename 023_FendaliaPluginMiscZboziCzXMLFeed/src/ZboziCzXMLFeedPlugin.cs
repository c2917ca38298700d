/*
 * A nopCommerce plugin that manages its own lifecycle and adds admin widgets. Install and update
 * both write the Czech label and hint resources for the settings form. They also make sure a
 * schedule task row for ZboziCzScheduledTask exists, and only then call the base implementation.
 * Two admin widget zones, product details and category details, are each mapped to their own view
 * component. GetConfigurationPageUrl points the admin to the plugin's Configure action.
 */
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Components;
using Nop.Core;
using Nop.Services.Cms;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Infrastructure;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed
{
    /// <summary>
    /// Plugin implementation
    /// </summary>
    public class ZboziCzXMLFeedPlugin : BasePlugin, IWidgetPlugin
    {
        private readonly IWebHelper _webHelper;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Despite its name, this holds the schedule task service. RegisterScheduledTasks uses it
        /// to look up and insert the task row.
        /// </summary>
        private readonly IScheduleTaskService _zboziCzScheduledTask;

        /// <summary>
        /// False keeps the plugin visible in the admin widget list.
        /// </summary>
        public bool HideInWidgetList => false;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="webHelper">WebHelper</param>
        /// <param name="localizationService">Localization service</param>
        /// <param name="zboziCzScheduledTask">Schedule task service</param>
        public ZboziCzXMLFeedPlugin(IWebHelper webHelper,
            ILocalizationService localizationService,
            IScheduleTaskService zboziCzScheduledTask)
        {
            _webHelper = webHelper;
            _localizationService = localizationService;
            _zboziCzScheduledTask = zboziCzScheduledTask;
        }

        /// <summary>
        /// Install plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task InstallAsync()
        {
            // The resources and the task are written before base.InstallAsync runs, and exceptions
            // they throw reach the installer.
            await CreateLocalizedStrings();
            // This is safe to repeat, because RegisterScheduledTasks inserts only when no task
            // with the same type exists.
            await RegisterScheduledTasks();

            await base.InstallAsync();
        }

        /// <summary>
        /// Update plugin
        /// </summary>
        /// <param name="currentVersion">Current version</param>
        /// <param name="targetVersion">Target version</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            // Update runs the same two steps as install. Existing resource values are overwritten
            // with the texts below, and an existing task row is left unchanged.
            await CreateLocalizedStrings();
            await RegisterScheduledTasks();

            // The base update runs last, after resources and the task are in place.
            await base.UpdateAsync(currentVersion, targetVersion);
        }

        /// <summary>
        /// Uninstall plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task UninstallAsync()
        {
            // Only the base uninstall runs here. The locale resources and the schedule task row
            // written at install are not deleted by this method.
            await base.UninstallAsync();
        }

        /// <summary>
        /// Get a list of available widget zones where this widget can be rendered
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            // Both zones are admin zones, so these widgets render only in the back office, beside
            // product and category editing.
            return Task.FromResult<IList<string>>(new List<string>
            {
                AdminWidgetZones.ProductDetailsBlock,
                AdminWidgetZones.CategoryDetailsBlock
            });
        }

        /// <summary>
        /// Zones are matched by string equality. Any zone other than the two listed returns null,
        /// and no component is rendered there.
        /// </summary>
        public Type GetWidgetViewComponent(string widgetZone)
        {
            if (widgetZone == AdminWidgetZones.ProductDetailsBlock)
            {
                return typeof(ZboziCzCategoryAdminViewComponent);
            }

            if (widgetZone == AdminWidgetZones.CategoryDetailsBlock)
            {
                return typeof(ZboziCzCategoryAdminCategoryViewComponent);
            }

            return null;
        }

        /// <summary>
        /// Get URL for configuration page
        /// </summary>
        /// <returns>URL for configuration page</returns>
        public override string GetConfigurationPageUrl()
        {
            // GetStoreLocation returns the store root ending in a slash, so the relative admin
            // path is appended without a leading slash.
            return _webHelper.GetStoreLocation() + "Admin/ZboziCzXMLFeed/Configure";
        }

        /// <summary>
        /// Create localized strings
        /// </summary>
        public async Task CreateLocalizedStrings()
        {
            // There is one label key and one .Hint key for each property of
            // ZboziCzXMLFeedSettings, named Plugins.Misc.ZboziCzXMLFeed.Fields.<Property>. The
            // dictionary initializer throws ArgumentException at run time if a key is added twice.
            var resources = new Dictionary<string, string>
            {
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.EnableFeed", "Povolit generování XML feedu" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.EnableFeed.Hint", "Pokud je aktivní, bude se feed generovat automaticky v zadaném intervalu." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.ProductCurrency", "Měna produktů" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.ProductCurrency.Hint", "Vyberte měnu, ve které budou ceny produktů ve feedu." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.IncludeDiscounts", "Zahrnout slevy" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.IncludeDiscounts.Hint", "Zahrnout aplikované slevy do výsledné ceny ve feedu." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.TextLanguageCode", "Jazyk textu" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.TextLanguageCode.Hint", "Jazyk, ve kterém budou popisy produktů ve feedu." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.UseAttributeCombinations", "Použít kombinace atributů" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.UseAttributeCombinations.Hint", "Pokud je aktivní, budou generovány i kombinace produktových atributů." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.UseSpecificationAttributes", "Použít specifikační atributy" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.UseSpecificationAttributes.Hint", "Zahrnout specifikační atributy (např. barva, rozměry) do feedu." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.ImageSize", "Velikost obrázku" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.ImageSize.Hint", "Velikost obrázků v pixelech, které se zahrnou do feedu (např. 600)." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.GenerateIntervalMinutes", "Interval generování (v minutách)" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.GenerateIntervalMinutes.Hint", "Jak často (v minutách) se má feed automaticky generovat." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.MaxCpc", "Maximální CPC" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.MaxCpc.Hint", "Maximální cena za proklik (CPC) použitá ve feedu." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.MaxCpcInOffers", "Maximální CPC v nabídkách" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.MaxCpcInOffers.Hint", "Maximální CPC nastavené pro jednotlivé nabídky." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.DefaultProductNameSource", "Zdroj názvu produktu" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.DefaultProductNameSource.Hint", "Zvolte, zda se má jako název produktu použít název produktu nebo specifikační atribut (např. spec_attr_123)." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.DefaultCategoryName", "Výchozí název kategorie" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.DefaultCategoryName.Hint", "Použije se v případě, že produkt není zařazen v žádné mapované kategorii." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.EnableZboziCzConversionTracking", "Povolit sledování konverzí Zboží.cz" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.EnableZboziCzConversionTracking.Hint", "Aktivujte, pokud chcete sledovat konverze pomocí Zboží.cz." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.EstablishmentID", "ID provozovny" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.EstablishmentID.Hint", "Identifikační číslo vaší provozovny pro Zboží.cz." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.SklikConversionCodeID", "ID konverzního kódu Sklik" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.SklikConversionCodeID.Hint", "Identifikátor pro sledování konverzí ve Skliku." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.ZboziCzPrivateKey", "Soukromý klíč Zboží.cz" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.ZboziCzPrivateKey.Hint", "Soukromý klíč pro autorizaci na Zboží.cz API." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.TrackingType", "Typ sledování" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.TrackingType.Hint", "Vyberte typ sledování konverzí." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.ZboziCzConversionScript", "Skript pro sledování konverzí" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.ZboziCzConversionScript.Hint", "JavaScriptový kód, který se vloží pro sledování konverzí." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.EnableCustomerReviews", "Povolit recenze zákazníků" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.EnableCustomerReviews.Hint", "Aktivujte, pokud chcete zákaznické recenze a dotazníky aktivovat." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.ConsentPopupText", "Výzva k poskytnutí souhlasu" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.ConsentPopupText.Hint", "Text, který se zobrazí zákazníkovi při žádosti o souhlas se zasláním dotazníku." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.ConsentCheckboxLabel", "Text checkboxu" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.ConsentCheckboxLabel.Hint", "Popis checkboxu pro zákazníka, který souhlas potvrzuje nebo odmítá." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.ConsentCheckboxMeaning", "Význam zaškrtnutí" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.ConsentCheckboxMeaning.Hint", "Například 'Souhlas' nebo 'Odmítnutí' - význam zaškrtnutí checkboxu." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.EnableRetargeting", "Povolit retargeting" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.EnableRetargeting.Hint", "Zapněte retargetingovou funkci pro sledování návštěvníků." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.RetargetingID", "ID retargetingového kódu" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.RetargetingID.Hint", "Identifikační číslo retargetingového kódu, který se používá pro sledování." },

                { "Plugins.Misc.ZboziCzXMLFeed.Fields.RetargetingScript", "Retargetingový skript" },
                { "Plugins.Misc.ZboziCzXMLFeed.Fields.RetargetingScript.Hint", "JavaScriptový kód, který se vloží na stránku pro retargeting." },
            };

            // A failure here surfaces to the awaiting caller.
            await _localizationService.AddOrUpdateLocaleResourceAsync(resources);
        }

        /// <summary>
        /// Register scheduled tasks
        /// </summary>
        public async Task RegisterScheduledTasks()
        {
            // The lookup uses the type string, which must equal the full name of
            // ZboziCzScheduledTask for an existing row to be found.
            var scheduleTask = await _zboziCzScheduledTask.GetTaskByTypeAsync(ZboziCzXMLFeedDefaults.ZboziCzXMLFeedServiceType);
            // When a row already exists nothing is changed. Edits to the name, interval or flags
            // below therefore reach only installs where no task row exists yet.
            if (scheduleTask == null)
            {
                // The interval is a fixed 30 seconds, independent of GenerateIntervalMinutes.
                // StopOnError false keeps the task enabled after a failed run.
                scheduleTask = new Nop.Core.Domain.ScheduleTasks.ScheduleTask
                {
                    Name = ZboziCzXMLFeedDefaults.ZboziCzXMLFeedServiceName,
                    Type = ZboziCzXMLFeedDefaults.ZboziCzXMLFeedServiceType,
                    Enabled = true,
                    Seconds = 30,
                    StopOnError = false,
                    LastEnabledUtc = DateTime.UtcNow
                };

                await _zboziCzScheduledTask.InsertTaskAsync(scheduleTask);
            }
        }
    }
}
