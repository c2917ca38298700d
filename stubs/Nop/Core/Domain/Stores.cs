// Stand-in for the shop host's store entity.
namespace Nop.Core.Domain.Stores;

public partial class Store : BaseEntity
{
    public string Name { get; set; }
    public string Url { get; set; }
    public string CompanyName { get; set; }
    public int DefaultLanguageId { get; set; }
    public int DisplayOrder { get; set; }
}
