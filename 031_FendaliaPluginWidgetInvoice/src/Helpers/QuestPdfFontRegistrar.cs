/*
 * Registers the DejaVu Sans fonts from the plugin's Content/fonts folder with QuestPDF once per
 * process. The regular and bold files are required, and a missing one throws
 * FileNotFoundException. The two oblique variants are registered only if present. A static flag
 * makes later calls return immediately.
 */
using System.IO;
using Nop.Core.Infrastructure;
using QuestPDF.Drawing;

namespace Fendalia.Plugin.Widget.Invoice.Helpers;

public static class QuestPdfFontRegistrar
{
    static bool _fontsRegistered;
    public static void EnsureRegistered()
    {
        void RegisterOrThrow(string basePath, string file)
        {
            var fullPath = Path.Combine(basePath, file);
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException("Font file not found: " + fullPath);
            }
            using var fs = File.OpenRead(fullPath);
            FontManager.RegisterFont(fs);
        }

        void RegisterIfExists(string basePath, string file)
        {
            var fullPath = Path.Combine(basePath, file);
            if (!File.Exists(fullPath))
                return;
            using var fs = File.OpenRead(fullPath);
            FontManager.RegisterFont(fs);
        }

        // The flag is checked only after the local helper functions are defined; once it is set,
        // no files are read again.
        if(_fontsRegistered) return;

        var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
        var fontsDir = fileProvider.MapPath("~"+InvoiceDefaults.PluginPath+"/Content/fonts");

        // Required
        RegisterOrThrow(fontsDir, "DejaVuSans.ttf");
        RegisterOrThrow(fontsDir, "DejaVuSans-Bold.ttf");

        // Optional
        RegisterIfExists(fontsDir, "DejaVuSans-Oblique.ttf");
        RegisterIfExists(fontsDir, "DejaVuSans-BoldOblique.ttf");
        
        // The flag is set only after both required fonts were registered. If a required file was
        // missing, the method threw before reaching this line, so the next call tries again.
        _fontsRegistered = true;
    }
}
