// Stand-in for the shop host's store entity.
namespace Nop.Core.Domain.Stores;

public partial class Store : BaseEntity
{
    public string Name { get; set; }
    public string Url { get; set; }
    public string CompanyName { get; set; }
    public string CompanyAddress { get; set; }
    public string CompanyPhoneNumber { get; set; }
    public int DefaultLanguageId { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// An entity that can be limited to some stores.
/// </summary>
public partial interface IStoreMappingSupported
{
    bool LimitedToStores { get; set; }
}

public partial class StoreMapping : BaseEntity
{
    public int EntityId { get; set; }
    public string EntityName { get; set; }
    public int StoreId { get; set; }
}
