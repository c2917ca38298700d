/*
 * Registers the plugin's bundled DejaVu Sans font files with QuestPDF's font manager, resolving
 * the fonts folder under the plugin path through the Nop file provider. Regular and bold files are
 * required and throw FileNotFoundException when absent, while the oblique variants are skipped if
 * missing.
 */
namespace Fendalia.Plugin.Widget.Invoice.Services.Helpers;
#region Using Directives

using Fendalia.Plugin.Widget.Invoice.Infrastructure;

using Microsoft.Extensions.DependencyInjection;

using global::Nop.Core.Infrastructure;

using QuestPDF.Drawing;

using System.IO;

#endregion
/// <summary>
/// Registers embedded PDF fonts that are available to QuestPDF.
/// </summary>
public static class QuestPdfFontRegistrar
{
    /// <summary>
    /// Set only after every registration finishes, so a thrown exception leaves it false and the
    /// next call tries the whole registration again.
    /// </summary>
    private static bool _fontsRegistered;

    /// <summary>
    /// Ensures that all required PDF fonts are registered.
    /// </summary>
    public static void EnsureRegistered()
    {
        if (_fontsRegistered)
            return;

        var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
        var fontsPath = fileProvider.MapPath($"~{InvoiceDefaults.PluginPath}/Resources/Fonts");

        RegisterOrThrow("DejaVuSans.ttf");
        RegisterOrThrow("DejaVuSans-Bold.ttf");

        // These files are optional, so a missing one only skips its registration.
        RegisterIfExists("DejaVuSans-Oblique.ttf");
        RegisterIfExists("DejaVuSans-BoldOblique.ttf");

        _fontsRegistered = true;

        void RegisterOrThrow(string file)
        {
            var path = Path.Combine(fontsPath, file);
            if (!File.Exists(path))
                throw new FileNotFoundException($"Font file not found: {path}");

            using var stream = File.OpenRead(path);
            FontManager.RegisterFont(stream);
        }

        void RegisterIfExists(string file)
        {
            var path = Path.Combine(fontsPath, file);
            if (!File.Exists(path))
                return;

            using var stream = File.OpenRead(path);
            FontManager.RegisterFont(stream);
        }
    }
}
