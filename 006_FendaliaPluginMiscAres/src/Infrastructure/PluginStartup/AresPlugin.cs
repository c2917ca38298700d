/*
 * Plugin lifecycle for nopCommerce. Installing makes sure an ICO text-box attribute exists for
 * customers and for addresses, stores default settings and adds localization resources before the
 * base install runs. Updating refreshes those resources. Uninstalling deletes the settings and
 * every resource whose name starts with Plugins.Misc.Ares.
 */
using System.Threading.Tasks;
using Fendalia.Nop.Utils;
using Fendalia.Nop.Utils.CustomAttributes;
using Fendalia.Nop.Utils.CustomAttributes.Address;
using Fendalia.Nop.Utils.CustomAttributes.Customer;
using Fendalia.Nop.Utils.Helpers;
using Fendalia.Plugin.Misc.Ares.Infrastructure.Settings;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;

namespace Fendalia.Plugin.Misc.Ares.Infrastructure.PluginStartup;

public class AresPlugin : BasePlugin, IMiscPlugin
{
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly ILanguageService _languageService;
    private readonly IWebHelper _webHelper;
    private readonly IRepository<CustomerAttribute> _customerAttributeRepo;
    private readonly IRepository<AddressAttribute> _addressAttributeRepo;

    public AresPlugin(ISettingService settingService, ILocalizationService localizationService, ILanguageService languageService, IWebHelper webHelper, IRepository<CustomerAttribute> customerAttribute, IRepository<AddressAttribute> addressAttribute)
    {
        _settingService = settingService;
        _localizationService = localizationService;
        _languageService = languageService;
        _webHelper = webHelper;
        _customerAttributeRepo = customerAttribute;
        _addressAttributeRepo = addressAttribute;
    }

    public override async Task InstallAsync()
    {
        await CustomerAttributeHelper.EnsureCustomerAttributeAsync(_customerAttributeRepo, CustomerCustomAttributes.IcoAttributeName, AttributeControlType.TextBox, false, 1);
        await AddressAttributeHelper.EnsureAddressAttributeAsync(_addressAttributeRepo, AddressCustomAttributes.IcoAttributeName, AttributeControlType.TextBox, false, 1);

        // A new AresSettings has Enabled false, so PageRenderingEventConsumer injects nothing
        // until an admin turns the plugin on.
        await _settingService.SaveSettingAsync(new AresSettings() { });
        await LocalizationHelper.AddOrUpdateLocalizationAsync<AresPlugin>(_localizationService, _languageService);

        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // Runs on a version change, so new or changed resource strings reach existing installs.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<AresPlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);


    }

    public override async Task UninstallAsync()
    {       

        await _settingService.DeleteSettingAsync<AresSettings>();
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Misc.Ares");
        await base.UninstallAsync();
    }
    /// <summary>
    /// Resolves to the store URL plus Admin/Ares/Configure, which is the GET Configure action of
    /// AresController in the admin area.
    /// </summary>
    public override string GetConfigurationPageUrl()
        => $"{_webHelper.GetStoreLocation()}Admin/{AresDefaults.AresAdminMenuItemSystemName}/Configure";

}
