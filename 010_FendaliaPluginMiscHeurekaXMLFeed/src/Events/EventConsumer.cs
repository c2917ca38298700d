using System.Linq;
using System.Threading.Tasks;
using Nop.Services.Events;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Fendalia;
using Fendalia.Plugin.Misc.HeurekaXMLFeed;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Events
{
    /// <summary>
    /// Adds the plugin configuration page to the admin menu.
    /// </summary>
    public class EventConsumer :
        IConsumer<AdminMenuCreatedEvent>
    {
        private readonly IPermissionService _permissionService;

        public EventConsumer(IPermissionService permissionService)
        {
            _permissionService = permissionService;
        }

        /// <summary>
        /// Handle menu creating event and add the plugin menu
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
        {
            var rootNode = eventMessage.RootMenuItem;

            // Najdi nebo vytvoř FENDALIA menu
            var fendaliaMenu = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "FENDALIA");
            // The shared FENDALIA group may already exist from another plugin of the same vendor,
            // so it is looked up before being created. This prevents two identical groups.
            if (fendaliaMenu == null)
            {
                fendaliaMenu = new Nop.Web.Framework.Menu.AdminMenuItem
                {
                    SystemName = "FENDALIA",
                    Title = "FENDALIA",
                    Visible = true,
                    IconClass = "fas fa-plug"
                };
                // Places the group just before the third party plugins section so it stays near
                // the top.
                rootNode.InsertBefore("Third party plugins", fendaliaMenu);
            }

            // Vytvoř podmenu pro Heureka
            var heurekaMenu = new Nop.Web.Framework.Menu.AdminMenuItem
            {
                SystemName = "FENDALIA.Heureka",
                Title = "Heureka",
                Visible = true,
                IconClass = "fas fa-box"
            };

            var configMenu = new Nop.Web.Framework.Menu.AdminMenuItem
            {
                SystemName = "FENDALIA.Heureka.Configure",
                Title = "Konfigurace",
                Url = eventMessage.GetMenuItemUrl("HeurekaXMLFeed", "Configure"),
                Visible = true,
                IconClass = "fas fa-cog"
            };
            // A new Heureka submenu is created on every menu build. It is not looked up first, so
            // only this plugin should add it.
            heurekaMenu.ChildNodes.Add(configMenu);

            fendaliaMenu.ChildNodes.Add(heurekaMenu);

            return Task.CompletedTask;
        }
    }
}
