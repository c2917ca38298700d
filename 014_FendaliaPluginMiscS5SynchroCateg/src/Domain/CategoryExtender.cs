/*
 * Entity linking a nopCommerce category ID to its ERP ID and category code.
 */
using Nop.Core;

namespace Fendalia.Plugin.Misc.S5SynchroCategories.Domain;

public class CategoryExtender : BaseEntity
{
    public string ExternalERPID { get; set; }
    public int NOPCCategoryID { get; set; }
    public string CategoryCode { get; set; }
}
