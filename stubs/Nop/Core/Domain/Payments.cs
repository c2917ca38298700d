// Stand-in for the shop host's payment domain.
namespace Nop.Core.Domain.Payments;

public enum PaymentStatus
{
    Pending = 10,
    Authorized = 20,
    Paid = 30,
    PartiallyRefunded = 35,
    Refunded = 40,
    Voided = 50
}

public enum RecurringPaymentType
{
    NotSupported = 0,
    Manual = 10,
    Automatic = 20
}

public enum PaymentMethodType
{
    Unknown = 0,
    Standard = 10,
    Redirection = 15,
    Button = 20
}

public partial class PaymentSettings : Nop.Core.Configuration.ISettings
{
    public List<string> ActivePaymentMethodSystemNames { get; set; } = new();
}
