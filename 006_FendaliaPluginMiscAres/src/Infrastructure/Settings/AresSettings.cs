/*
 * Per-store plugin switch; a bool defaults to false, which keeps storefront injection off.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.Ares.Infrastructure.Settings;

public class AresSettings : ISettings
{
  
    public bool Enabled { get; set; }



}
