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

public partial class PaymentSettings : Nop.Core.Configuration.ISettings
{
    public List<string> ActivePaymentMethodSystemNames { get; set; } = new();
}
