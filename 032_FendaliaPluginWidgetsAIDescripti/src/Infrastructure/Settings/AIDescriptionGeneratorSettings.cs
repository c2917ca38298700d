/*
 * Persisted plugin settings, read and written through the nopCommerce settings service; install
 * fills only PromptTemplate.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Widgets.AIDescriptionGenerator.Infrastructure.Settings;

public class AIDescriptionGeneratorSettings : ISettings
{
    public string Provider { get; set; }
    public string ApiKey { get; set; }
    public string DefaultLanguage { get; set; }

    public string PromptTemplate { get; set; }

    public bool EnableAdminButton { get; set; }
}
