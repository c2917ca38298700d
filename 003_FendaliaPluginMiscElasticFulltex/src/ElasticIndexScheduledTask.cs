/*
 * Runs a full product reindex whenever the scheduler fires, but only when immediate updates are
 * switched off. Settings are read fresh on every run, so changing that flag takes effect on the
 * next run.
 */
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.ScheduleTasks;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Implementations;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Settings;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Tasks;

public class ElasticIndexScheduledTask : IScheduleTask
{
    private readonly ElasticIndexingService _indexingService;
    private readonly ISettingService _settingService;
    private readonly ILogger _logger;

    public ElasticIndexScheduledTask(
        ElasticIndexingService indexingService,
        ISettingService settingService,
        ILogger logger)
    {
        _indexingService = indexingService;
        _settingService = settingService;
        _logger = logger;
    }

    public async Task ExecuteAsync()
    {
        var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>();

        // When changes are pushed to the index as they happen, the periodic rebuild is skipped and
        // nothing is logged.
        if (settings.ImmediatelyUpdate)
            return;

        await _indexingService.IndexAllProductsAsync();
        await _logger.InformationAsync("[Elastic] Scheduled full reindex executed");
    }
}
