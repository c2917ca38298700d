/*
 * Central constants: the custom entity name joins a shared data-object prefix, an underscore and
 * the entity type's name, and PluginPath roots the plugin's view paths.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Widgets.ProductAttachments.Core.Domain;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Infrastructure
{
    public class ProductAttachmentDefaults
    {
        public static string ProductAttachmentEntityCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + $"_{nameof(ProductAttachmentEntity)}";
        public static string PluginPath => "/Plugins/Fendalia.Plugin.Widgets.ProductAttachments/";
    }
}
