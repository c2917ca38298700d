/*
 * Hooks the Heureka feed plugin into nopCommerce as a widget plugin. It places two admin view
 * components on the product and category detail pages and sends the admin to its own configuration
 * page. Installing or updating first writes the Czech admin labels, then registers the scheduled
 * feed task, and only then hands over to the base class. Both steps are safe to repeat: resources
 * are added or updated, and the task is inserted only when no task with the same type exists.
 * Uninstalling only calls the base implementation.
 */
using System;
using Nop.Web.Framework.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Plugins;
using Nop.Web.Framework.Menu;
using Nop.Core;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Components;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nop.Services.Localization;
using Nop.Services.ScheduleTasks;
using Nop.Core.Domain.ScheduleTasks;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed
{
    public class HeurekaXMLFeedPlugin : BasePlugin, IWidgetPlugin
    {
        #region Fields
        /// <summary>
        /// Supplies the store location used to build the configuration page address.
        /// </summary>
        private readonly IWebHelper _webHelper;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Despite its name this is the general schedule task service, used here to find and insert
        /// the feed task.
        /// </summary>
        private readonly IScheduleTaskService _heurekaScheduledTask;
        #endregion
        #region Ctor
        public HeurekaXMLFeedPlugin(IWebHelper webHelper,
            ILocalizationService localizationService,
            IScheduleTaskService heurekaScheduledTask)
        {
            _webHelper = webHelper;
            _localizationService = localizationService;
            _heurekaScheduledTask = heurekaScheduledTask;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returning false keeps the plugin listed among widgets in the admin.
        /// </summary>
        public bool HideInWidgetList
        {
            get { return false; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Strings are written first, then the task is registered, and the base install runs last;
        /// an exception in either of the first two steps ends the method before the base call.
        /// </summary>
        public override async Task InstallAsync()
        {
            await CreateLocalizedStrings();
            await RegisterScheduledTasks();
            await base.InstallAsync();
        }
        /// <summary>
        /// Repeats the install steps on a version change, so newly added resource keys are inserted
        /// and a missing task is created. Existing resource values are overwritten with the texts
        /// below.
        /// </summary>
        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            await CreateLocalizedStrings();
            await RegisterScheduledTasks();
            await base.UpdateAsync(currentVersion, targetVersion);
        }
        /// <summary>
        /// Only delegates to the base class; no plugin-specific step runs here.
        /// </summary>
        public override async Task UninstallAsync()
        {
            await base.UninstallAsync();
        }

        /// <summary>
        /// These zones decide where nopCommerce asks GetWidgetViewComponent for a component. Both
        /// are admin detail pages, so the plugin adds nothing to public store pages through this
        /// list.
        /// </summary>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            return Task.FromResult<IList<string>>(new List<string>
            {
                AdminWidgetZones.ProductDetailsBlock,
                AdminWidgetZones.CategoryDetailsBlock
            });
        }

        /// <summary>
        /// Maps each zone returned by GetWidgetZonesAsync to its view component; any other zone
        /// yields null, meaning no component is shown there.
        /// </summary>
        public Type GetWidgetViewComponent(string widgetZone)
        {
            if (widgetZone == AdminWidgetZones.ProductDetailsBlock)
                return typeof(HeurekaCategoryAdminViewComponent);
            if (widgetZone == AdminWidgetZones.CategoryDetailsBlock)
                return typeof(HeurekaCategoryOnCategoryAdminViewComponent);
            return null;
        }

        /// <summary>
        /// Appends the admin route directly to the store location, which nopCommerce returns ending
        /// in a slash. A location of host/ gives host/Admin/HeurekaXMLFeed/Configure.
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            return $"{_webHelper.GetStoreLocation()}Admin/HeurekaXMLFeed/Configure";
        }
        /// <summary>
        /// Looks the task up by its type string, so running this on every install and update
        /// inserts it at most once. An existing task's settings, such as an interval changed in the
        /// admin, are left untouched.
        /// </summary>
        public async Task RegisterScheduledTasks()
        {
           var heurekaTask = await _heurekaScheduledTask.GetTaskByTypeAsync(HeurekaXMLFeedDefaults.HeurekaXMLFeedServiceType);
            if (heurekaTask == null)
            {
              // The new task starts enabled and is scheduled every 30 seconds. With StopOnError
              // false it keeps running after an exception. LastEnabledUtc records the moment of
              // registration in UTC.
              await  _heurekaScheduledTask.InsertTaskAsync(new ScheduleTask
                {
                    Name = HeurekaXMLFeedDefaults.HeurekaXMLFeedServiceName,
                    Type = HeurekaXMLFeedDefaults.HeurekaXMLFeedServiceType,
                    Enabled = true,
                    Seconds = 30,
                    StopOnError = false,
                    LastEnabledUtc = DateTime.UtcNow
                });
            }
        }
        /// <summary>
        /// Writes Czech admin labels under the Plugins.Misc.HeurekaXMLFeed prefix for the
        /// configuration fields and section headings. Each key ending in .Hint holds the tooltip
        /// for the field whose key is the same without that suffix.
        /// </summary>
        public async Task CreateLocalizedStrings()
        {
            // AddOrUpdateLocaleResourceAsync inserts keys that are missing and overwrites those
            // that exist. Running it again therefore replaces any text edited in the admin for
            // these keys.
            await _localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>()
            {
                //Configuration
                { "Plugins.Misc.HeurekaXMLFeed.Fields.EnableFeed", "Povolit feed" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.EnableFeed.Hint", "Povolí generování Heureka XML feedu." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.TargetService", "Cílová služba" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.TargetService.Hint", "Např. Heureka.cz nebo Heureka.sk." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.ProductCurrency", "Měna produktu" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.ProductCurrency.Hint", "Kód měny použitý ve feedu (např. CZK)." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.IncludeDiscounts", "Zahrnout slevy" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.IncludeDiscounts.Hint", "Zahrne slevy do ceny ve feedu." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.TextLanguageCode", "Jazykový kód" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.TextLanguageCode.Hint", "Např. CS pro češtinu." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.UseAttributeCombinations", "Použít kombinace atributů" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.UseAttributeCombinations.Hint", "Zahrne varianty produktů do feedu." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.UseSpecificationAttributes", "Použít specifikační atributy" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.UseSpecificationAttributes.Hint", "Zahrne specifikační atributy do názvu produktu ve feedu." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.ImageSize", "Velikost obrázku" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.ImageSize.Hint", "Velikost obrázku v pixelech pro feed." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.GenerateIntervalMinutes", "Minimální interval generování (minuty)" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.GenerateIntervalMinutes.Hint", "Feed se negeneruje častěji než za tento interval." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.MaxCpc", "Maximální CPC" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.MaxCpc.Hint", "Maximální cena za proklik nastavená pro všechny produkty." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.DefaultProductNameSource", "Výchozí zdroj názvu produktu" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.DefaultProductNameSource.Hint", "Zadej, odkud se má brát název produktu – buď název produktu, nebo specifikační atribut." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.DefaultCategoryName", "Výchozí název kategorie" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.DefaultCategoryName.Hint", "Název, který se použije, pokud produkt nemá přiřazenou kategorii." },

                { "Plugins.Misc.HeurekaXMLFeed.Configuration.GeneralSettings", "Obecné nastavení" },

                // Nastavení Ověřeno zákazníky
                { "Plugins.Misc.HeurekaXMLFeed.Fields.EnableHeurekaVerifiedCustomers", "Povolit Ověřeno zákazníky" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.EnableHeurekaVerifiedCustomers.Hint", "Zaškrtni, pokud chceš aktivovat službu Ověřeno zákazníky od Heureky." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaSecretKey", "Tajný klíč Heureky" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaSecretKey.Hint", "Zadej tajný klíč, který získáš ve svém účtu Heureka pro napojení služby Ověřeno zákazníky." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.ConsentPopupText", "Text v popup okně se souhlasem" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.ConsentPopupText.Hint", "Text, který se zobrazí v popup okně s informacemi o zasílání dotazníků spokojenosti." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.ConsentCheckboxLabel", "Popisek u checkboxu" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.ConsentCheckboxLabel.Hint", "Text popisku vedle checkboxu se souhlasem se zasíláním dotazníků." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.ConsentCheckboxMeaning", "Význam zaškrtnutí" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.ConsentCheckboxMeaning.Hint", "Určuje, zda zaškrtnutí checkboxu znamená souhlas nebo odmítnutí (např. pro GDPR kompatibilitu)." },


                { "Plugins.Misc.HeurekaXMLFeed.Configuration.VerifiedCustomersSettings", "Ověřeno zákazníky" },

                // Widget nastavení
                { "Plugins.Misc.HeurekaXMLFeed.Fields.EnableHeurekaWidget", "Povolit Heureka widget" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.EnableHeurekaWidget.Hint", "Povolí vložení widgetu Heureka Ověřeno zákazníky na stránku." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaWidgetKey", "Klíč widgetu" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaWidgetKey.Hint", "Unikátní klíč widgetu získaný od Heureky." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaWidgetScript", "Vlastní skript widgetu" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaWidgetScript.Hint", "Možnost vložit vlastní kód widgetu Heureky (např. pro pokročilé nastavení)." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaWidgetTopOffset", "Horní odsazení widgetu" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaWidgetTopOffset.Hint", "Kolik pixelů od horního okraje stránky se má widget zobrazit." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaWidgetPosition", "Umístění widgetu" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaWidgetPosition.Hint", "Pozice widgetu na stránce – například vlevo nebo vpravo." },

                { "Plugins.Misc.HeurekaXMLFeed.Configuration.WidgetSettings", "Nastavení widgetu" },

                // Konverze
                { "Plugins.Misc.HeurekaXMLFeed.Configuration.ConversionSettings", "Nastavení měření konverzí" },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.EnableHeurekaConversionTracking", "Povolit měření konverzí" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.EnableHeurekaConversionTracking.Hint", "Aktivuje měření konverzí pomocí Heureka skriptů na stránce detailu produktu a stránce potvrzení objednávky." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaPublicKey", "Veřejný klíč e-shopu" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaPublicKey.Hint", "Veřejný identifikátor vašeho obchodu, získaný z administrace Heureky." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaConversionScriptProductDetail", "Kód měření – detail produktu" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaConversionScriptProductDetail.Hint", "JavaScriptový kód, který se vkládá na stránku detailu produktu pro sledování konverzí." },

                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaConversionScriptOrderCompleted", "Kód měření – objednávka dokončena" },
                { "Plugins.Misc.HeurekaXMLFeed.Fields.HeurekaConversionScriptOrderCompleted.Hint", "JavaScriptový kód, který se vkládá na stránku s potvrzením objednávky pro sledování úspěšných nákupů." },


            });
        }
        #endregion
    }
}
