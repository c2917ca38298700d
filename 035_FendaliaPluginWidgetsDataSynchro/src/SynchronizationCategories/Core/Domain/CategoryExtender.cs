/*
 * Entity row pairing ExternalERPID and CategoryCode, both declared non-null, with the integer
 * NOPCCategoryID.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Core.Domain
{
    public class CategoryExtender : BaseEntity
    {
        public string ExternalERPID { get; set; } = null!;
        public int NOPCCategoryID { get; set; }
        public string CategoryCode { get; set; } = null!;
    }
}
