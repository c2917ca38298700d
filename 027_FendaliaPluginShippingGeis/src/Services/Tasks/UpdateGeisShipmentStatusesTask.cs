using Fendalia.Plugin.Shipping.Geis.Interfaces;
using Nop.Services.ScheduleTasks;

namespace Fendalia.Plugin.Shipping.Geis.Services.Tasks;

/// <summary>
/// Scheduled job that refreshes Geis shipment statuses; each run does the whole pass in one call to
/// the status service.
/// </summary>
public class UpdateGeisShipmentStatusesTask : IScheduleTask
{
    private readonly IGeisShipmentStatusService _geisShipmentStatusService;

    public UpdateGeisShipmentStatusesTask(IGeisShipmentStatusService geisShipmentStatusService)
    {
        _geisShipmentStatusService = geisShipmentStatusService;
    }

    public async Task ExecuteAsync()
    {
        await _geisShipmentStatusService.ProcessGeisShipmentStatusesAsync();
    }
}
