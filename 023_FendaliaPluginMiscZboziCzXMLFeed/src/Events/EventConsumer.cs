/*
 * Each time the admin menu is built, this adds a two-level branch for the plugin. It reuses an
 * existing FENDALIA node found by system name, or creates one. It then attaches a ZboziCz node
 * whose single child links to the plugin's Configure action.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Nop.Services.Events;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Events
{
    /// <summary>
    /// Adds the plugin's configuration link to the admin menu under a shared FENDALIA group.
    /// </summary>
    public class EventConsumer : IConsumer<AdminMenuCreatedEvent>
    {
        private readonly IPermissionService _permissionService;
        
        public EventConsumer(
            IPermissionService permissionService)
        {
            _permissionService = permissionService;
        }

        public Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
        {
            var rootMenuItem = eventMessage.RootMenuItem;

            // Matching on SystemName lets other plugins that use the same group name share one
            // FENDALIA node instead of each adding their own.
            var fendaliaParent = rootMenuItem.ChildNodes
                .FirstOrDefault(x => x.SystemName == "FENDALIA");

            // Create a FENDALIA item if necessary
            if (fendaliaParent == null)
            {
                fendaliaParent = new AdminMenuItem
                {
                    SystemName = "FENDALIA",
                    Title = "FENDALIA",
                    Visible = true,
                    IconClass = "fas fa-plug"
                };
                // A newly created group is placed before the "Third party plugins" item among the
                // root's children.
                rootMenuItem.InsertBefore("Third party plugins", fendaliaParent);
            }

            var zboziCz = new AdminMenuItem
            {
                SystemName = "FENDALIA.ZboziCz",
                Title = "ZboziCz",
                Visible = true,
                IconClass = "fas fa-box"
            };
            
            var zboziCzConfigure = new AdminMenuItem
            {
                SystemName = "FENDALIA.ZboziCz.Configure",
                Title = "Konfigurace",
                Url = eventMessage.GetMenuItemUrl("ZboziCzXMLFeed", "Configure"),
                Visible = true,
                IconClass = "fas fa-cog"
            };
            
            zboziCz.ChildNodes.Add(zboziCzConfigure);
            fendaliaParent.ChildNodes.Add(zboziCz);

            // Nothing here is awaited, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
