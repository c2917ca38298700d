using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.ImportShoptet;

/// <summary>
/// Represents ImportShoptet settings
/// </summary>
public class ImportShoptetSettings : ISettings
{
}
