using Nop.Services.Events;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace Fendalia.Nop.MenuTemplate.Templates;

/// <summary>
/// Abstract base consumer for FENDALIA plugin menus
/// </summary>
public abstract class BaseFendaliaMenuConsumer : IConsumer<AdminMenuCreatedEvent>
{
    /// <summary>
    /// Plugin system name
    /// </summary>
    protected abstract string PluginSystemName { get; }

    /// <summary>
    /// Plugin title shown in menu
    /// </summary>
    protected abstract string PluginTitle { get; }

    /// <summary>
    /// Controller for Configure action. If set together with the action, a configuration menu item is created
    /// </summary>
    protected virtual string? ConfigureController => null;

    /// <summary>
    /// Action for Configure. If set together with the controller, a configuration menu item is created
    /// </summary>
    protected virtual string? ConfigureAction => null;

    /// <summary>
    /// Icon CSS class for the main plugin menu item
    /// </summary>
    protected virtual string IconClassName => "fas fa-box";

    /// <summary>
    /// Returns child menu items. Override to add custom menu items.
    /// </summary>
    protected virtual IEnumerable<ChildMenuItemDefinition> GetChildMenuItems()
    {
        // A configuration item is yielded only when both controller and action are non-empty;
        // otherwise an entry with no overrides has no children.
        if (!string.IsNullOrEmpty(ConfigureController) && !string.IsNullOrEmpty(ConfigureAction))
            yield return new ChildMenuItemDefinition
            {
                Title = "Konfigurace",
                Controller = ConfigureController,
                Action = ConfigureAction
            };
    }

    public Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
    {
        var root = eventMessage.RootMenuItem;

        var fendalia = root.ChildNodes
            .FirstOrDefault(x => x.SystemName == FendaliaMenuDefaults.MainMenuItem);

        // Only the first consumer to handle the event creates the shared vendor menu; later
        // consumers find it by system name and add their own entries under it.
        if (fendalia == null)
        {
            fendalia = new AdminMenuItem
            {
                SystemName = FendaliaMenuDefaults.MainMenuItem,
                Title = FendaliaMenuDefaults.Title,
                Visible = true,
                IconClass = FendaliaMenuDefaults.IconClass
            };

            // Places the shared vendor menu before the entry with that system name, so it sits
            // above the third-party plugins section.
            root.InsertBefore("Third party plugins", fendalia);
        }

        var pluginMenuItem = new AdminMenuItem
        {
            SystemName = PluginSystemName ?? "",
            Title = PluginTitle,
            Visible = true,
            IconClass = IconClassName
        };

        foreach (var child in GetChildMenuItems())
        {
            var item = new AdminMenuItem
            {
                SystemName = PluginSystemName + "." + child.Action,
                Title = child.Title,
                Url = eventMessage.GetMenuItemUrl(child.Controller, child.Action),
                Visible = true,
                IconClass = "fas fa-cog"
            };
            pluginMenuItem.ChildNodes.Add(item);
        }

        // Entries are appended, so their order under the vendor menu follows the order in which
        // consumers handle the event.
        fendalia.ChildNodes.Add(pluginMenuItem);

        return Task.CompletedTask;
    }
}
