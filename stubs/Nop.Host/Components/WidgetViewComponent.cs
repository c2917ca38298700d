/*
 * Renders the view even when no plugin supplies a component, where nopCommerce's widget component
 * returns empty content.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Cms;

namespace Nop.Host.Components;

public record WidgetItem(Type ComponentType, string WidgetZone, object? AdditionalData);

/// <summary>
/// Renders a widget zone: the view component of each active widget plugin that names the zone.
/// </summary>
public class WidgetViewComponent : ViewComponent
{
    private readonly IWidgetPluginManager _widgetPluginManager;
    private readonly IStoreContext _storeContext;

    public WidgetViewComponent(IWidgetPluginManager widgetPluginManager, IStoreContext storeContext)
    {
        _widgetPluginManager = widgetPluginManager;
        _storeContext = storeContext;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object? additionalData = null)
    {
        var store = await _storeContext.GetCurrentStoreAsync();
        var widgets = (await _widgetPluginManager.LoadActivePluginsAsync(store.Id, widgetZone))
            .Select(plugin => plugin.GetWidgetViewComponent(widgetZone))
            .Where(type => type != null)
            .Select(type => new WidgetItem(type, widgetZone, additionalData))
            .ToList();
        return View(widgets);
    }
}
