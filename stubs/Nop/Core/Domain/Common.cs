// Stand-in for the shop host's common entities.
namespace Nop.Core.Domain.Common;

/// <summary>
/// An entity that is marked deleted instead of removed.
/// </summary>
public partial interface ISoftDeletedEntity
{
    bool Deleted { get; set; }
}

public partial class Address : BaseEntity
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Company { get; set; }
    public int? CountryId { get; set; }
    public int? StateProvinceId { get; set; }
    public string City { get; set; }
    public string Address1 { get; set; }
    public string Address2 { get; set; }
    public string ZipPostalCode { get; set; }
    public string PhoneNumber { get; set; }

    /// <summary>
    /// The values of the address attributes, as XML.
    /// </summary>
    public string CustomAttributes { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}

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

public partial class CommonSettings : Nop.Core.Configuration.ISettings
{
}

public partial class AddressSettings : Nop.Core.Configuration.ISettings
{
}
