using System;
using System.Text.Json;
using System.Threading.Tasks;
using Fendalia.Nop.Utils.SynchronizationHandlerRegistry;
using Fendalia.Plugin.Widgets.ProductAttachments.InterPluginHandlers.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Fendalia.Plugin.Widgets.ProductAttachments.InterPluginHandlers.Implementations
{
    /// <summary>
    /// Handler pro komunikaci s Fendalia.FileStorage pluginem přes hub.
    /// Tato třída produkuje requesty do hubu pro uložení, načítání, mazání a aktualizaci souborů,
    /// a parsuje odpovědi, které přicházejí jako JSON retezec.
    /// </summary>
    public class FileSaveHubHandler
    {
        /// <summary>
        /// The provider is held so each hub query can resolve the target plugin's handler in the
        /// caller's scope.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        public FileSaveHubHandler(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Ověří, zda je plugin Fendalia.FileStorage aktivní a je nastaven na externí storage.
        /// Volá hub s query 'Fendalia.FileStorage.IsEnabled' a deserializuje FileStorageResponse.
        /// </summary>
        public async Task<bool> IsExternalFileStorageEnabledAsync()
        {
            // Store id 0 and an empty payload are sent because this query carries no input of its
            // own.
            var rawResponse = await HubSynchronizationRegistry.DispatchQueryAsync(
                "Fendalia.FileStorage.IsEnabled",
                0,
                string.Empty,
                serviceProvider: _serviceProvider);

            // An empty or blank reply is read as "external storage off", so a missing or silent
            // storage plugin falls back to other storage.
            if (string.IsNullOrWhiteSpace(rawResponse))
            {
                return false;
            }

            // Only the Enabled flag matters here; a reply without it or a JSON null deserializes
            // to null or false and gives false.
            var response = JsonSerializer.Deserialize<FileStorageResponse>(rawResponse);
            return response?.Enabled == true;
        }

        /// <summary>
        /// Uloží soubor do externího storage (pokud je dostupné). Vrací FileStorageResponse nebo null.
        /// </summary>
        public async Task<FileStorageResponse> SaveExternallyAsync(FileStorageRequest request, int storeId = 0)
        {
            // The request is sent as JSON text because the hub passes only strings between
            // plugins.
            var json = JsonSerializer.Serialize(request);
            var rawResponse = await HubSynchronizationRegistry.DispatchQueryAsync(
                "Fendalia.FileStorage.Save",
                storeId,
                json,
                serviceProvider: _serviceProvider);

            // A blank reply gives null rather than an exception, so callers must check for null
            // before reading the result.
            if (string.IsNullOrWhiteSpace(rawResponse))
            {
                return null;
            }

            return JsonSerializer.Deserialize<FileStorageResponse>(rawResponse);
        }

        /// <summary>
        /// Načte soubor z externího storage. Vrací FileStorageLoadResponse nebo null.
        /// </summary>
        public async Task<FileStorageLoadResponse> LoadExternallyAsync(string objectKey, int storeId = 0)
        {
            // Only ObjectKey is set; every other request field is serialized at its default value.
            var json = JsonSerializer.Serialize(new FileStorageRequest { ObjectKey = objectKey });
            var rawResponse = await HubSynchronizationRegistry.DispatchQueryAsync(
                "Fendalia.FileStorage.Load",
                storeId,
                json,
                serviceProvider: _serviceProvider);

            if (string.IsNullOrWhiteSpace(rawResponse))
            {
                return null;
            }

            return JsonSerializer.Deserialize<FileStorageLoadResponse>(rawResponse);
        }

        /// <summary>
        /// Smaže soubor v externím storage. Vrací FileStorageResponse nebo null.
        /// </summary>
        public async Task<FileStorageResponse> DeleteExternallyAsync(string objectKey, int storeId = 0)
        {
            // Deletion is keyed by the object key alone, so the key stored on the attachment must
            // match the one the storage returned on save.
            var json = JsonSerializer.Serialize(new FileStorageRequest { ObjectKey = objectKey });
            var rawResponse = await HubSynchronizationRegistry.DispatchQueryAsync(
                "Fendalia.FileStorage.Delete",
                storeId,
                json,
                serviceProvider: _serviceProvider);

            if (string.IsNullOrWhiteSpace(rawResponse))
            {
                return null;
            }

            return JsonSerializer.Deserialize<FileStorageResponse>(rawResponse);
        }

        /// <summary>
        /// Aktualizuje soubor v externím storage. Vrací FileStorageResponse nebo null.
        /// </summary>
        public async Task<FileStorageResponse> UpdateExternallyAsync(FileStorageRequest request, int storeId = 0)
        {
            // The whole request is forwarded, so the storage plugin decides which fields an update
            // overwrites.
            var json = JsonSerializer.Serialize(request);
            var rawResponse = await HubSynchronizationRegistry.DispatchQueryAsync(
                "Fendalia.FileStorage.Update",
                storeId,
                json,
                serviceProvider: _serviceProvider);

            if (string.IsNullOrWhiteSpace(rawResponse))
            {
                return null;
            }

            return JsonSerializer.Deserialize<FileStorageResponse>(rawResponse);
        }
    }
}
