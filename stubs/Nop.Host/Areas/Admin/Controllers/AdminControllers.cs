// The admin pages the parts are reached from: dashboard with the menu, plugin list, scheduled
// tasks, warehouses, and the access-denied page.
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework;
using Nop.Web.Areas.Admin.Controllers;

namespace Nop.Host.Areas.Admin.Controllers;

/// <summary>
/// This stub only returns the view, unlike nopCommerce's HomeController.Index, which prepares a
/// dashboard model first.
/// </summary>
public class HomeController : BaseAdminController
{
    public IActionResult Index() => View();
}

public class PluginController : BaseAdminController
{
    private readonly IPluginService _pluginService;

    public PluginController(IPluginService pluginService)
    {
        _pluginService = pluginService;
    }

    /// <summary>
    /// No action of these stub controllers checks a permission, unlike nopCommerce, whose admin
    /// actions do so and return the access-denied view when the permission is missing.
    /// </summary>
    public async Task<IActionResult> List()
    {
        var plugins = (await _pluginService.GetPluginDescriptorsAsync<IPlugin>(LoadPluginsMode.All))
            .Select(d => (Descriptor: d, ConfigurationUrl: d.Installed ? d.Instance<IPlugin>(HttpContext.RequestServices).GetConfigurationPageUrl() : null))
            .ToList();
        return View(plugins);
    }

    private async Task<PluginDescriptor?> FindAsync(string systemName) =>
        (await _pluginService.GetPluginDescriptorsAsync<IPlugin>(LoadPluginsMode.All)).FirstOrDefault(d => d.SystemName == systemName);

    /// <summary>
    /// Install and Uninstall run at once here. In nopCommerce these actions only mark the plugin,
    /// and the install or uninstall takes place when the application restarts.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Install(string systemName)
    {
        if (await FindAsync(systemName) is { } descriptor)
            await _pluginService.InstallPluginAsync(descriptor);
        return RedirectToAction(nameof(List));
    }

    [HttpPost]
    public async Task<IActionResult> Uninstall(string systemName)
    {
        if (await FindAsync(systemName) is { } descriptor)
            await _pluginService.UninstallPluginAsync(descriptor);
        return RedirectToAction(nameof(List));
    }
}

public class ScheduleTaskController : BaseAdminController
{
    private readonly IScheduleTaskService _scheduleTaskService;
    private readonly INotificationService _notificationService;

    public ScheduleTaskController(IScheduleTaskService scheduleTaskService, INotificationService notificationService)
    {
        _scheduleTaskService = scheduleTaskService;
        _notificationService = notificationService;
    }

    public async Task<IActionResult> List() => View(await _scheduleTaskService.GetAllTasksAsync(true));

    [HttpPost]
    public async Task<IActionResult> RunNow(int id)
    {
        var task = await _scheduleTaskService.GetTaskByIdAsync(id);
        if (task == null)
            return RedirectToAction(nameof(List));

        // The task's Type names its class, with or without its assembly.
        var type = Type.GetType(task.Type) ?? AppDomain.CurrentDomain.GetAssemblies()
            .Select(assembly => assembly.GetType(task.Type)).FirstOrDefault(t => t != null);
        task.LastStartUtc = DateTime.UtcNow;
        try
        {
            if (type == null)
                throw new InvalidOperationException($"Task type {task.Type} was not found");
            var instance = (IScheduleTask)ActivatorUtilities.GetServiceOrCreateInstance(HttpContext.RequestServices, type);
            await instance.ExecuteAsync();
            task.LastSuccessUtc = DateTime.UtcNow;
            _notificationService.SuccessNotification($"{task.Name}: done");
        }
        catch (Exception exception)
        {
            _notificationService.ErrorNotification($"{task.Name}: {exception.Message}");
        }
        task.LastEndUtc = DateTime.UtcNow;
        await _scheduleTaskService.UpdateTaskAsync(task);
        return RedirectToAction(nameof(List));
    }
}

public class ShippingController : BaseAdminController
{
    private readonly IRepository<Warehouse> _warehouseRepository;

    public ShippingController(IRepository<Warehouse> warehouseRepository)
    {
        _warehouseRepository = warehouseRepository;
    }

    public IActionResult Warehouses() => View(_warehouseRepository.Table.OrderBy(w => w.Name).ToList());
}

public class QueuedEmailController : BaseAdminController
{
    private readonly IRepository<QueuedEmail> _queuedEmailRepository;

    public QueuedEmailController(IRepository<QueuedEmail> queuedEmailRepository)
    {
        _queuedEmailRepository = queuedEmailRepository;
    }

    public IActionResult List() => View(_queuedEmailRepository.Table.OrderByDescending(e => e.Id).ToList());
}

/// <summary>
/// All settings: every setting row, each saved as typed (the host's way to reach settings that no
/// configuration page edits).
/// </summary>
public class SettingController : BaseAdminController
{
    private readonly IRepository<Nop.Core.Domain.Configuration.Setting> _settingRepository;

    public SettingController(IRepository<Nop.Core.Domain.Configuration.Setting> settingRepository)
    {
        _settingRepository = settingRepository;
    }

    public IActionResult AllSettings() => View(_settingRepository.Table.OrderBy(s => s.Name).ThenBy(s => s.StoreId).ToList());

    [HttpPost]
    public async Task<IActionResult> SettingUpdate(string name, string value, int storeId)
    {
        var setting = _settingRepository.Table.FirstOrDefault(s => s.StoreId == storeId && string.Equals(s.Name, name, StringComparison.InvariantCultureIgnoreCase));
        if (setting == null)
            await _settingRepository.InsertAsync(new Nop.Core.Domain.Configuration.Setting { Name = name.Trim(), Value = value ?? string.Empty, StoreId = storeId });
        else
        {
            setting.Value = value ?? string.Empty;
            await _settingRepository.UpdateAsync(setting);
        }
        return RedirectToAction(nameof(AllSettings));
    }
}

[Area(AreaNames.ADMIN)]
public class SecurityController : Controller
{
    public IActionResult AccessDenied() => View();
}

/// <summary>
/// The admin store and customer pages, shown with the widget zones that parts add to them.
/// </summary>
public class StoreController : BaseAdminController
{
    private readonly Nop.Services.Stores.IStoreService _storeService;

    public StoreController(Nop.Services.Stores.IStoreService storeService)
    {
        _storeService = storeService;
    }

    public async Task<IActionResult> List() => View(await _storeService.GetAllStoresAsync());

    public async Task<IActionResult> Edit(int id) =>
        await _storeService.GetStoreByIdAsync(id) is { } store ? View(store) : RedirectToAction(nameof(List));
}

public class CustomerController : BaseAdminController
{
    private readonly Nop.Services.Customers.ICustomerService _customerService;

    public CustomerController(Nop.Services.Customers.ICustomerService customerService)
    {
        _customerService = customerService;
    }

    public async Task<IActionResult> List() => View(await _customerService.GetAllCustomersAsync());

    public async Task<IActionResult> Edit(int id)
    {
        var customer = await _customerService.GetCustomerByIdAsync(id);
        if (customer == null || customer.Deleted)
            return RedirectToAction(nameof(List));
        // Fills only Id and Email, unlike nopCommerce, which builds the whole customer model
        // through its model factory.
        return View(new Nop.Web.Areas.Admin.Models.Customers.CustomerModel { Id = customer.Id, Email = customer.Email });
    }
}
