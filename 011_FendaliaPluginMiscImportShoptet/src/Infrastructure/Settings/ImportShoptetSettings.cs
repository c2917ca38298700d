using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.ImportShoptet.Infrastructure.Settings;

/// <summary>
/// Represents settings for plugin
/// </summary>
public class ImportShoptetSettings : ISettings
{
}
