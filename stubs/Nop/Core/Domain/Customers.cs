// Stand-in for the shop host's customer entities.
namespace Nop.Core.Domain.Customers;

public partial class Customer : BaseEntity, Nop.Core.Domain.Common.ISoftDeletedEntity
{
    public Guid CustomerGuid { get; set; }
    public string Username { get; set; }
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Company { get; set; }
    public string Phone { get; set; }
    public int? BillingAddressId { get; set; }
    public int? ShippingAddressId { get; set; }
    public int? LanguageId { get; set; }
    public int? CurrencyId { get; set; }
    public bool Active { get; set; }
    public bool Deleted { get; set; }
    public bool IsSystemAccount { get; set; }
    public bool RequireReLogin { get; set; }
    public string SystemName { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public string VatNumber { get; set; }
    public int VatNumberStatusId { get; set; }
    public string StreetAddress { get; set; }
    public string ZipPostalCode { get; set; }
    public string City { get; set; }
    public int CountryId { get; set; }
    public int StateProvinceId { get; set; }
    public bool IsTaxExempt { get; set; }
    public int AffiliateId { get; set; }
    public bool HasShoppingCartItems { get; set; }
    public int FailedLoginAttempts { get; set; }
    public DateTime LastActivityDateUtc { get; set; }
    public int RegisteredInStoreId { get; set; }
}

public partial class CustomerRole : BaseEntity
{
    public string Name { get; set; }
    public string SystemName { get; set; }
    public bool Active { get; set; }
}

public partial class CustomerCustomerRoleMapping : BaseEntity
{
    public int CustomerId { get; set; }
    public int CustomerRoleId { get; set; }
}

public partial class CustomerAddressMapping : BaseEntity
{
    public int CustomerId { get; set; }
    public int AddressId { get; set; }
}

public partial class CustomerPassword : BaseEntity
{
    public int CustomerId { get; set; }
    public string Password { get; set; }
    public int PasswordFormatId { get; set; }
    public string PasswordSalt { get; set; }
    public DateTime CreatedOnUtc { get; set; }

    public PasswordFormat PasswordFormat
    {
        get => (PasswordFormat)PasswordFormatId;
        set => PasswordFormatId = (int)value;
    }
}

public enum PasswordFormat
{
    Clear = 0,
    Hashed = 1,
    Encrypted = 2
}

public partial class CustomerSettings : Nop.Core.Configuration.ISettings
{
    /// <summary>
    /// The hash algorithm of hashed passwords.
    /// </summary>
    public string HashedPasswordFormat { get; set; } = "SHA512";
}

public partial class CustomerAttributeValue : BaseEntity
{
    public int AttributeId { get; set; }
    public string Name { get; set; }
}

public partial class CustomerAttribute : BaseEntity
{
    public string Name { get; set; }
    public bool IsRequired { get; set; }
    public int AttributeControlTypeId { get; set; }
    public int DisplayOrder { get; set; }
}

public enum CustomerLoginResults
{
    Successful = 1,
    CustomerNotExist = 2,
    WrongPassword = 3,
    NotActive = 4,
    Deleted = 5,
    NotRegistered = 6,
    LockedOut = 7
}

public static partial class NopCustomerDefaults
{
    public static string AdministratorsRoleName => "Administrators";
    public static string RegisteredRoleName => "Registered";
    public static string GuestsRoleName => "Guests";
    public static string BackgroundTaskCustomerName => "BackgroundTask";
    public static string SelectedShippingOptionAttribute => "SelectedShippingOption";
    public static string SelectedPickupPointAttribute => "SelectedPickupPoint";
    public static string SelectedPaymentMethodAttribute => "SelectedPaymentMethod";
}
