using System;
using System.Collections.Concurrent;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Threading.Tasks;
using Nest;
using Nop.Services.Configuration;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Models;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Services;

/// <summary>
/// Takes one search client lazily from a cache shared per server address and index, and keeps it for
/// the life of this instance, so later changes to ServerAddress or IndexName take effect only in a new scope.
/// </summary>
public class ElasticUtilsService
{
    private readonly ISettingService _settingService;

    private ElasticClient? _client;
    private static readonly ConcurrentDictionary<string, ElasticClient> _clients = new ConcurrentDictionary<string, ElasticClient>();

    public ElasticUtilsService(ISettingService settingService)
    {
        _settingService = settingService;
    }

    private ElasticClient Client
    {
        get
        {
            if (_client != null)
                return _client;

            // Blocks on the async settings load because a property getter cannot await.
            var settings = _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>().GetAwaiter().GetResult();

            var serverUrl = settings.ServerAddress?.TrimEnd('/');
            if (string.IsNullOrWhiteSpace(serverUrl))
                throw new Exception("ElasticUtilsService: ServerAddress není nakonfigurováno.");

            if (!Uri.IsWellFormedUriString(serverUrl, UriKind.Absolute))
            {
                // bez protokolu zkusíme přidat http://
                serverUrl = "http://" + serverUrl;
                if (!Uri.IsWellFormedUriString(serverUrl, UriKind.Absolute))
                    throw new Exception($"ElasticUtilsService: Neplatná URL v ServerAddress: '{settings.ServerAddress}'");
            }

            _client = _clients.GetOrAdd(serverUrl + "|" + settings.IndexName, _ => new ElasticClient(new ConnectionSettings(new Uri(serverUrl))
                .DefaultIndex(settings.IndexName)));

            return _client;
        }
    }

    /// <summary>
    /// Ověří, zda zadaný index existuje.
    /// </summary>
    public async Task<bool> IndexExistsAsync(string indexName)
    {
        var existsResponse = await Client.Indices.ExistsAsync(indexName);
        return existsResponse.Exists;
    }

    /// <summary>
    /// Vrací počet dokumentů v indexu, nebo null pokud index neexistuje / chyba.
    /// </summary>
    public async Task<long?> GetDocumentCountAsync(string indexName)
    {
        // Counted as untyped documents so the count does not depend on the product model.
        var countResponse = await Client.CountAsync<object>(c => c
            .Index(indexName)
        );
        return countResponse.IsValid
            ? countResponse.Count
            : null;
    }

    /// <summary>
    /// Vrací velikost indexu jako lidsky čitelný řetězec, nebo null při chybě.
    /// </summary>
    public async Task<string?> GetIndexSizeAsync(string indexName)
    {
        var statsResponse = await Client.Indices.StatsAsync(indexName);
        // Statistics are keyed by index name; if the name is absent from the response, the method
        // returns null rather than throwing.
        if (!statsResponse.IsValid || !statsResponse.Indices.ContainsKey(indexName))
            return null;

        var sizeInBytes = Convert.ToInt64(statsResponse.Indices[indexName].Total.Store?.SizeInBytes ?? 0);
        return FormatBytes(sizeInBytes);
    }

    private static string FormatBytes(long byteCount)
    {
        string[] sizeSuffixes = { "B", "KB", "MB", "GB", "TB" };
        if (byteCount == 0)
            return "0 B";

        // The unit is picked by the base-1024 logarithm, e.g. 1536 bytes gives i = 1, and 1536 /
        // 1024 = 1.5 shows as "1.5 KB". Zero is handled separately because Log(0) is negative
        // infinity.
        var i = Convert.ToInt32(Math.Floor(Math.Log(byteCount) / Math.Log(1024)));
        var adjustedSize = byteCount / Math.Pow(1024, i);

        return $"{adjustedSize:0.##} {sizeSuffixes[i]}";
    }

    /// <summary>
    /// Vyhledá produkty v indexu podle klíčových slov a stránkuje výsledky.
    /// </summary>
    /// <param name="keywords">Klíčová slova pro fulltextové hledání</param>
    /// <param name="pageIndex">Index stránky (0-based)</param>
    /// <param name="pageSize">Velikost stránky (počet na stránku)</param>
    /// <returns>ElasticSearchResult obsahující nalezené ProductId a celkový počet</returns>
    public async Task<ElasticSearchResult> SearchProductIdsAsync(string keywords, int pageIndex, int pageSize)
    {
        // ziskám nastavení pro název indexu
        var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>();

        // zvýším celkový počet připojení a uložím
        await IncrementConnectionsCountAsync();

        // Provedu fulltextové hledání v indexu
        var response = await Client.SearchAsync<ProductIndexModel>(s => s
            .Index(settings.IndexName)
            .From(pageIndex * pageSize)
            .Size(pageSize)
            .Query(q => q
                .MultiMatch(m => m
                    .Fields(f => f
                        .Field(p => p.Name)
                        .Field(p => p.Description)
                        .Field(p => p.Sku)
                    )
                    .Query(keywords)
                    .Fuzziness(Fuzziness.Auto)
                )
            )
        );

        if (!response.IsValid)
            throw new Exception($"ElasticUtilsService: Vyhledávání selhalo: {response.ServerError?.ToString() ?? response.OriginalException?.Message}", response.OriginalException);

        // Naplním seznam ProductId z výsledků
        var productIds = response.Hits
            .Select(hit => hit.Source.ProductId)
            .ToList();

        // The total is narrowed from long to int; a total above int.MaxValue would overflow.
        return new ElasticSearchResult
        {
            ProductIds = productIds,
            TotalCount = (int)response.Total
        };
    }

    /// <summary>
    /// Zvyšuje počitadlo celkových připojení v nastavení o 1.
    /// </summary>
    private async Task IncrementConnectionsCountAsync()
    {
        // The counter is stored as a string setting. A missing or non-numeric value restarts it at
        // 0, and every search causes one settings write.
        var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>();

        // Zajistí, že ConnectionsCount je číslo, jinak začne od 0
        var currentCount = int.TryParse(settings.ConnectionsCount, out var cnt) ? cnt : 0;
        currentCount++;

        settings.ConnectionsCount = currentCount.ToString();
        await _settingService.SaveSettingAsync(settings);
    }

    /// <summary>
    /// The GUID makes every call return a new, unique name. Lowercasing, then removing combining
    /// marks, whitespace, hyphens and the characters listed in the pattern, keeps the name within
    /// index-name rules; "Obchod Č" becomes "obchod_c_products_&lt;guid without hyphens&gt;".
    /// </summary>
    public string CreateSafeIndexName(string storeName)
    {
        // Vytvoříme základní obsah
        string indexNamePreRegex = $"{storeName}_Products_{Guid.NewGuid()}".ToLowerInvariant();

        // Normalize, abys z diakritiky dostal "base char + combining mark"
        string normalized = indexNamePreRegex.Normalize(NormalizationForm.FormD).Trim();

        // Odebereme combining marks (Mn)
        // plus všechny standardní znaky [\s\-\",<>\\/,|>?*]
        var pattern = @"[\p{Mn}\s\-\"",<>\\/,|>?*]+";

        // Hyphens are removed as well, so the GUID part is 32 hex characters.
        string cleaned = Regex.Replace(normalized, pattern, string.Empty);

        // Obnovit do "složeného" tvaru, ať je string rozumně standardní
        string result = cleaned.Normalize(NormalizationForm.FormC).Trim();

        return result;
    }

}
