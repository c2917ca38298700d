/*
 * Loads locale resources from JSON files shipped beside a plugin assembly into each installed
 * language that has a mapped file. It also deletes resources by name prefix. Each file must be a
 * flat JSON object that maps resource names to text.
 */
using Nop.Services.Localization;
using System.Text.Json;

namespace Fendalia.Nop.Utils
{
    public static class LocalizationHelper
    {
        private static readonly string LocalizationFolderName = "Localization";

        public static async Task AddOrUpdateLocalizationAsync<TPlugin>(this ILocalizationService localizationService, ILanguageService languageService)
        {
            var languages = await languageService.GetAllLanguagesAsync();

            foreach (var lang in languages)
            {
                // Only cs-CZ and en-US are mapped; languages with any other culture get no
                // resources from here.
                string? fileName = lang.LanguageCulture switch
                {
                    "cs-CZ" => "cs.json",
                    "en-US" => "en.json",
                    _ => null
                };

                if (fileName != null)
                {
                    var root = Path.GetDirectoryName(typeof(TPlugin).Assembly.Location);

                    // Searches the assembly's folder and all its subfolders, so every cs.json or
                    // en.json found below it is applied to the language, in enumeration order.
                    var files = Directory.EnumerateFiles(root!, fileName,
                        SearchOption.AllDirectories);

                    foreach (var filePath in files)
                    {
                        if (File.Exists(filePath))
                        {
                            var json = await File.ReadAllTextAsync(filePath);
                            // Deserialize throws JsonException for nested or non-string values,
                            // which stops the whole loop.
                            var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
                            if (dict != null)
                                await localizationService.AddOrUpdateLocaleResourceAsync(dict, lang.Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The same, called on the plugin itself.
        /// </summary>
        public static Task AddOrUpdateLocalizationAsync<TPlugin>(this TPlugin plugin, ILocalizationService localizationService, ILanguageService languageService) =>
            localizationService.AddOrUpdateLocalizationAsync<TPlugin>(languageService);

        public static async Task DeleteLocalizationAsync(ILocalizationService localizationService, string prefix)
        {
            await localizationService.DeleteLocaleResourcesAsync(prefix);
        }
    }
}
