// Stand-in for the shop host's common entities.
namespace Nop.Core.Domain.Common;

public partial class AddressAttribute : BaseEntity
{
    public string Name { get; set; }
    public bool IsRequired { get; set; }
    public int AttributeControlTypeId { get; set; }
    public int DisplayOrder { get; set; }
}

public partial class AddressAttributeValue : BaseEntity
{
    public int AttributeId { get; set; }
    public string Name { get; set; }
}

/// <summary>
/// A value stored against any entity, found by the entity's type name (KeyGroup), id and key.
/// </summary>
public partial class GenericAttribute : BaseEntity
{
    public int EntityId { get; set; }
    public string KeyGroup { get; set; }
    public string Key { get; set; }
    public string Value { get; set; }
    public int StoreId { get; set; }
    public DateTime? CreatedOrUpdatedDateUTC { get; set; }
}
