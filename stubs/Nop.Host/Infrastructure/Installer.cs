// The first start: fills the data store from App_Data/seed.json, then installs every plugin and
// turns each widget on, as an administrator would in the plugin and widget lists.
using System.Text.Json;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Shipping;
using Nop.Services.Payments;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Pickup;

namespace Nop.Host.Infrastructure;

/// <summary>
/// Seeds the in-memory store from a JSON file instead of nopCommerce's installation service. Each
/// property name there must match exactly one entity class name, and a row without a positive Id
/// gets one more than the previous row's. It then installs each plugin not yet installed, logging a
/// failure and moving on.
/// </summary>
public static class Installer
{
    public static async Task InstallAsync(IServiceProvider services, string seedFile)
    {
        using var scope = services.CreateScope();
        var provider = scope.ServiceProvider;
        var logger = provider.GetRequiredService<ILogger<Program>>();

        var store = provider.GetRequiredService<InMemoryDataStore>();
        using (var seed = JsonDocument.Parse(await File.ReadAllTextAsync(seedFile)))
        {
            var entityTypes = typeof(BaseEntity).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseEntity))).ToList();
            foreach (var table in seed.RootElement.EnumerateObject())
            {
                var type = entityTypes.Single(t => t.Name == table.Name);
                var nextId = 1;
                foreach (var row in table.Value.EnumerateArray())
                {
                    var entity = (BaseEntity)row.Deserialize(type)!;
                    if (entity.Id <= 0)
                        entity.Id = nextId;
                    nextId = entity.Id + 1;
                    store.Load(entity);
                }
            }
        }

        var pluginService = provider.GetRequiredService<IPluginService>();
        var settingService = provider.GetRequiredService<ISettingService>();
        foreach (var descriptor in await pluginService.GetPluginDescriptorsAsync<IPlugin>(LoadPluginsMode.NotInstalledOnly))
        {
            try
            {
                await pluginService.InstallPluginAsync(descriptor);
                // Widgets, payment and shipping methods are turned on, as an administrator would.
                if (typeof(IWidgetPlugin).IsAssignableFrom(descriptor.PluginType))
                {
                    var widgetSettings = await settingService.LoadSettingAsync<WidgetSettings>();
                    widgetSettings.ActiveWidgetSystemNames.Add(descriptor.SystemName);
                    await settingService.SaveSettingAsync(widgetSettings);
                }
                if (typeof(IPaymentMethod).IsAssignableFrom(descriptor.PluginType))
                {
                    var paymentSettings = await settingService.LoadSettingAsync<PaymentSettings>();
                    paymentSettings.ActivePaymentMethodSystemNames.Add(descriptor.SystemName);
                    await settingService.SaveSettingAsync(paymentSettings);
                }
                var shippingSettings = await settingService.LoadSettingAsync<ShippingSettings>();
                if (typeof(IShippingRateComputationMethod).IsAssignableFrom(descriptor.PluginType))
                    shippingSettings.ActiveShippingRateComputationMethodSystemNames.Add(descriptor.SystemName);
                if (typeof(IPickupPointProvider).IsAssignableFrom(descriptor.PluginType))
                    shippingSettings.ActivePickupPointProviderSystemNames.Add(descriptor.SystemName);
                await settingService.SaveSettingAsync(shippingSettings);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "Plugin {SystemName} failed to install", descriptor.SystemName);
            }
        }
    }
}
