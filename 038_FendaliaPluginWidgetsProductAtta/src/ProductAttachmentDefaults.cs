/*
 * Supplies the plugin's fixed names: an entity name built on a shared prefix, and the plugin's web
 * path, which is used to locate views.
 */
using Fendalia.Nop.Utils;

namespace Fendalia.Plugin.Widgets.ProductAttachments
{
    public class ProductAttachmentDefaults
    {
        public static string ProductAttachmentEntityCustomName
        {
            get { return FendaliaNopDefaults.FendaliaDataObjectPrefix + "_ProductAttachmentEntity"; }
        }

        public static string PluginPath
        {
            get { return "/Plugins/Fendalia.Plugin.Widgets.ProductAttachments/"; }
        }
    }
}
