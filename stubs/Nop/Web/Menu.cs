// Stand-in for the shop host's admin menu: the host builds its own nodes, then publishes
// AdminMenuCreatedEvent so plugins can add theirs.
using Microsoft.AspNetCore.Routing;
using Nop.Services.Events;
using Nop.Web.Framework.Menu;

namespace Nop.Web.Framework.Menu
{
    public partial class AdminMenuItem
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string IconClass { get; set; }
        public bool Visible { get; set; }
        public IList<AdminMenuItem> ChildNodes { get; set; } = new List<AdminMenuItem>();

        /// <summary>
        /// Inserts the item before the node with that system name, searching the whole subtree;
        /// returns false and inserts nothing when no such node exists.
        /// </summary>
        public virtual bool InsertBefore(string itemSystemName, AdminMenuItem newMenuItem)
        {
            var index = ChildNodes.ToList().FindIndex(n => n.SystemName == itemSystemName);
            if (index >= 0)
            {
                ChildNodes.Insert(index, newMenuItem);
                return true;
            }
            return ChildNodes.Any(n => n.InsertBefore(itemSystemName, newMenuItem));
        }
    }

    public interface IAdminMenu
    {
        Task<AdminMenuItem> GetRootNodeAsync();
        string GetMenuItemUrl(string controllerName, string actionName);
    }

    public partial class AdminMenu : IAdminMenu
    {
        private readonly Nop.Core.Events.IEventPublisher _eventPublisher;
        private readonly LinkGenerator _linkGenerator;

        public AdminMenu(Nop.Core.Events.IEventPublisher eventPublisher, LinkGenerator linkGenerator)
        {
            _eventPublisher = eventPublisher;
            _linkGenerator = linkGenerator;
        }

        /// <summary>
        /// Every item is visible here, while the host's menu hides items the current administrator
        /// has no permission for.
        /// </summary>
        private AdminMenuItem Item(string systemName, string title, string iconClass, string? controller = null, string? action = null) => new()
        {
            SystemName = systemName,
            Title = title,
            IconClass = iconClass,
            Url = controller == null ? null! : GetMenuItemUrl(controller, action!),
            Visible = true
        };

        /// <summary>
        /// This stub builds a small fixed tree with far fewer nodes than the host's admin menu, so
        /// a plugin's InsertBefore can find only these system names.
        /// </summary>
        public virtual async Task<AdminMenuItem> GetRootNodeAsync()
        {
            var root = Item("Home", "Home", "fas fa-home");
            root.ChildNodes.Add(Item("Dashboard", "Dashboard", "fas fa-desktop", "Home", "Index"));
            var catalog = Item("Catalog", "Catalog", "fas fa-book");
            catalog.ChildNodes.Add(Item("Products", "Products", "far fa-dot-circle", "Product", "List"));
            catalog.ChildNodes.Add(Item("Categories", "Categories", "far fa-dot-circle", "Category", "List"));
            root.ChildNodes.Add(catalog);
            var sales = Item("Sales", "Sales", "fas fa-shopping-cart");
            sales.ChildNodes.Add(Item("Orders", "Orders", "far fa-dot-circle", "Order", "List"));
            root.ChildNodes.Add(sales);
            var configuration = Item("Configuration", "Configuration", "fas fa-cogs");
            configuration.ChildNodes.Add(Item("Local plugins", "Local plugins", "far fa-dot-circle", "Plugin", "List"));
            configuration.ChildNodes.Add(Item("Warehouses", "Warehouses", "far fa-dot-circle", "Shipping", "Warehouses"));
            root.ChildNodes.Add(configuration);
            var system = Item("System", "System", "fas fa-cube");
            system.ChildNodes.Add(Item("Schedule tasks", "Schedule tasks", "far fa-dot-circle", "ScheduleTask", "List"));
            system.ChildNodes.Add(Item("Message queue", "Message queue", "far fa-dot-circle", "QueuedEmail", "List"));
            root.ChildNodes.Add(system);
            root.ChildNodes.Add(Item("Third party plugins", "Plugins", "fas fa-bars"));

            await _eventPublisher.PublishAsync(new Events.AdminMenuCreatedEvent(this, root));
            return root;
        }

        public virtual string GetMenuItemUrl(string controllerName, string actionName) =>
            _linkGenerator.GetPathByAction(actionName, controllerName, new { area = AreaNames.ADMIN })
            ?? $"/{AreaNames.ADMIN}/{controllerName}/{actionName}";
    }
}

namespace Nop.Web.Framework.Events
{
    public partial class AdminMenuCreatedEvent
    {
        private readonly IAdminMenu _adminMenu;

        public AdminMenuCreatedEvent(IAdminMenu adminMenu, AdminMenuItem rootMenuItem)
        {
            _adminMenu = adminMenu;
            RootMenuItem = rootMenuItem;
        }

        public AdminMenuItem RootMenuItem { get; }

        public string GetMenuItemUrl(string controllerName, string actionName) => _adminMenu.GetMenuItemUrl(controllerName, actionName);
    }
}
