using Fendalia.Plugin.Widget.InfraCore.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Widget.InfraCore.Presentation.Controllers;

/// <summary>
/// The plugin's configuration page; the plugin has no settings to edit.
/// </summary>
[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
public class InfraCoreController : BasePluginController
{
    public IActionResult Configure()
    {
        return View($"~{InfraCoreDefaults.PluginPath}/Widget/InfraCore/Presentation/Views/Configure.cshtml");
    }
}
