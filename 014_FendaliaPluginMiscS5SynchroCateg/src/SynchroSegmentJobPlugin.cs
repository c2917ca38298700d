/*
 * Registers the category synchronization as a nopCommerce misc plugin. Installing, updating and
 * uninstalling add nothing beyond what BasePlugin does.
 */
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using System.Threading.Tasks;
using Nop.Services.Messages;
using Nop.Core;
using Nop.Services.Stores;
using Nop.Services.Security;
using Fendalia.Nop.Utils;

namespace Fendalia.Plugin.Misc.S5SynchroCategories;

/// <summary>
/// Represents the plugin
/// </summary>
public class SynchroSegmentJobPlugin : BasePlugin, IMiscPlugin
{

    #region Fields

    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly IWebHelper _webHelper;

    #endregion

    #region Ctor

    public SynchroSegmentJobPlugin()
    {

    }


    #endregion

    #region Methods

    public override async Task InstallAsync()
    {

        await base.InstallAsync();
    }

    /// <summary>
    /// Both version strings go to the base class unchanged; no version-specific step runs here.
    /// </summary>
    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        await base.UninstallAsync();
    }

    #endregion
}
