/*
 * Runs as a nopCommerce scheduled task and hands each run to the DPD shipment status service. It
 * keeps no state of its own, so an exception from the service reaches the scheduler.
 */
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Nop.Services.ScheduleTasks;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Tasks;

public class UpdateDpdShipmentStatusesTask : IScheduleTask
{
    private readonly IDPDShipmentStatusService _dpdShipmentStatusService;

    public UpdateDpdShipmentStatusesTask(IDPDShipmentStatusService shipmentStatusService)
    {
        _dpdShipmentStatusService = shipmentStatusService;
    }

    public async Task ExecuteAsync()
    {
        await _dpdShipmentStatusService.ProccessDPDShipmentStatuses();
    }
}
