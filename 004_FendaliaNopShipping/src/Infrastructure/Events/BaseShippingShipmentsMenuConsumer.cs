using Nop.Services.Events;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace Fendalia.Nop.Shipping.Infrastructure.Events
{
    /// <summary>
    /// Base admin menu consumer that adds a "Shipments" submenu item under "Sales".
    /// Derived classes must provide plugin-specific <see cref="PluginSystemName"/>,
    /// <see cref="MenuTitle"/>, and <see cref="ControllerName"/>.
    /// </summary>
    public abstract class BaseShippingShipmentsMenuConsumer : IConsumer<AdminMenuCreatedEvent>
    {
        #region Abstract members

        /// <summary>
        /// Gets the plugin system name, e.g. "Fendalia.Nop.Shipping.DpdIntrum".
        /// The submenu SystemName will be "{PluginSystemName}.Shipments".
        /// </summary>
        protected abstract string PluginSystemName { get; }

        /// <summary>
        /// Gets the menu item title, e.g. "Zásilky DpdIntrum".
        /// </summary>
        protected abstract string MenuTitle { get; }

        /// <summary>
        /// Gets the MVC controller name, e.g. "CarrierShipment".
        /// </summary>
        protected abstract string ControllerName { get; }

        #endregion

        #region Virtual members

        /// <summary>
        /// Gets the MVC action name. Defaults to "List".
        /// </summary>
        protected virtual string ActionName => "List";

        /// <summary>
        /// Gets the Font Awesome icon class. Defaults to a dot-circle icon.
        /// </summary>
        protected virtual string IconClassName => "far fa-dot-circle";

        /// <summary>
        /// Gets the parent menu system name to inject the item into. Defaults to "Sales".
        /// </summary>
        protected virtual string ParentSystemName => "Sales";

        #endregion

        #region IConsumer

        /// <inheritdoc />
        public Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
        {
            // The menu event can arrive without a root item; there is then nothing to attach to,
            // so the handler exits quietly instead of throwing.
            if (eventMessage?.RootMenuItem == null)
            {
                return Task.CompletedTask;
            }

            var parentMenu = eventMessage.RootMenuItem.ChildNodes
                .FirstOrDefault(x => x.SystemName == ParentSystemName);

            // If the store's menu has no node with the parent system name, the item is skipped
            // rather than added at the root.
            if (parentMenu == null)
            {
                return Task.CompletedTask;
            }

            var subMenuSystemName = PluginSystemName + ".Shipments";

            // This guard keeps the handler idempotent. It prevents a duplicate entry when the
            // event is raised more than once, or when two consumers share a plugin system name.
            if (parentMenu.ChildNodes.Any(x => x.SystemName == subMenuSystemName))
            {
                return Task.CompletedTask;
            }

            // The URL is built through the event so that it follows the admin area routing, not a
            // hand-written path.
            var url = eventMessage.GetMenuItemUrl(ControllerName, ActionName);

            var shipmentsMenu = new AdminMenuItem
            {
                SystemName = subMenuSystemName,
                Title = MenuTitle,
                Visible = true,
                IconClass = IconClassName,
                Url = url
            };

            parentMenu.ChildNodes.Add(shipmentsMenu);

            return Task.CompletedTask;
        }

        #endregion
    }
}
