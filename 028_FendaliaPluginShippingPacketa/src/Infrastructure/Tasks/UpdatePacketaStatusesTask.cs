/*
 * Runs as a nopCommerce scheduled task: ExecuteAsync hands the whole job to the injected shipment
 * status service's ProccessPacketaShipmentStatuses and awaits it, so any exception it throws
 * reaches whatever runs the task.
 */
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Services.ScheduleTasks;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Tasks;

public class UpdatePacketaStatusesTask : IScheduleTask
{
    #region Fields

    private readonly IPacketaShipmentStatusService _packetaShipmentStatusService;

    #endregion

    #region Constructor
    
    public UpdatePacketaStatusesTask(IPacketaShipmentStatusService shipmentStatusService)
    {
        _packetaShipmentStatusService = shipmentStatusService;
    }
    #endregion
    #region Methods

    public async Task ExecuteAsync()
    {
        await _packetaShipmentStatusService.ProccessPacketaShipmentStatuses();
    }
    #endregion
}
