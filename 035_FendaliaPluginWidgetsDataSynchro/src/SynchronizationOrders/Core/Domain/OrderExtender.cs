/*
 * Stored entity that links a platform order, through NOPCOrderID, to its external IDs, with a date
 * and flags tracking the hand-off; BaseEntity supplies Id.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Core.Domain
{
    public class OrderExtender : BaseEntity
    {
        public string ExternalID { get; set; }
        public int NOPCOrderID { get; set; }
        public string OzExternalID { get; set; }
        public DateTime SentToExternalSystemDate { get; set; }
        public bool ReceivedByExternalSystem { get; set; }
        public bool IsBeingProcessing { get; set; }
    }
}
