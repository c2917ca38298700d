/*
 * Scheduled task whose every run hands off to the injected Packeta shipment service, which
 * processes shipment statuses.
 */
using Nop.Services.ScheduleTasks;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Tasks;

public class UpdatePacketaStatusesTask : IScheduleTask
{
    private readonly IPacketaShipmentService _packetaShipmentService;

    public UpdatePacketaStatusesTask(IPacketaShipmentService shipmentService)
    {
        _packetaShipmentService = shipmentService;
    }

    public async System.Threading.Tasks.Task ExecuteAsync()
    {
        // Awaited, so the scheduler sees this run as finished or failed only once status
        // processing ends.
        await _packetaShipmentService.ProccessPacketaShipmentStatuses();
    }
}
