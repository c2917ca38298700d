/*
 * Scheduled job that, each time the nopCommerce task scheduler runs it, hands the whole PPL
 * shipment status refresh to the injected status service and awaits its completion.
 */
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using System.Threading.Tasks;
using Nop.Services.ScheduleTasks;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Tasks
{
    public class UpdatePPLStatusesTask : IScheduleTask
    {
        private readonly IPPLShipmentStatusService _pplShipmentStatusService;

        public UpdatePPLStatusesTask(IPPLShipmentStatusService shipmentStatusService)
        {
            _pplShipmentStatusService = shipmentStatusService;
        }

        public async Task ExecuteAsync()
        {
            await _pplShipmentStatusService.ProccessPPLShipmentStatuses();
        }
    }
}
