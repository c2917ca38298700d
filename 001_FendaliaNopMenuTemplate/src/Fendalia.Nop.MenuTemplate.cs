using System.Reflection;

namespace Fendalia.Nop.MenuTemplate;

/// <summary>
/// Represents plugin defaults
/// </summary>
public static class FendaliaMenuDefaults
{
    /// <summary>
    /// Main menu item sysname - systemName of FENDALIA menu item.
    /// </summary>
    public const string MainMenuItem = "FENDALIA";

    /// <summary>
    /// Main menu item title - name of FENDALIA menu item.
    /// </summary>
    public const string Title = "FENDALIA";

    /// <summary>
    /// Main menu item iconClass - font awesome class name of FENDALIA menu item icon.
    /// </summary>
    public const string IconClass = "fas fa-plug";
    
    /// <summary>
    /// Gets or sets the plugin assembly name
    /// </summary>
    public static string AssemblySystemName = Assembly.GetExecutingAssembly().GetName().Name;
}
