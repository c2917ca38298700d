// Stand-in for the shop host's payments: the payment plugins' contract, what they are asked
// and answer, and which of them are active.
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Services.Configuration;
using Nop.Services.Plugins;

namespace Nop.Services.Payments;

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

public partial class ProcessPaymentRequest
{
    public int StoreId { get; set; }
    public int CustomerId { get; set; }
    public Guid OrderGuid { get; set; }
    public decimal OrderTotal { get; set; }
    public string PaymentMethodSystemName { get; set; }

    /// <summary>
    /// Extra values collected at checkout; stored with the order.
    /// </summary>
    public Dictionary<string, object> CustomValues { get; set; } = new();
}

public partial class ProcessPaymentResult
{
    /// <summary>
    /// Carries only errors; nopCommerce's result also reports the new payment status and
    /// transaction ids, which its order placing reads.
    /// </summary>
    public IList<string> Errors { get; set; } = new List<string>();
    public bool Success => !Errors.Any();

    public void AddError(string error) => Errors.Add(error);
}

public partial class PostProcessPaymentRequest
{
    public Order Order { get; set; }
}

public partial class CapturePaymentRequest
{
    public Order Order { get; set; }
}

public partial class RefundPaymentRequest
{
    public Order Order { get; set; }
}

public partial class VoidPaymentRequest
{
    public Order Order { get; set; }
}

public partial class CancelRecurringPaymentRequest
{
    public Order Order { get; set; }
}

public abstract partial class PaymentResult
{
    public IList<string> Errors { get; set; } = new List<string>();
    public bool Success => !Errors.Any();

    public void AddError(string error) => Errors.Add(error);
}

public partial class CapturePaymentResult : PaymentResult
{
}

public partial class RefundPaymentResult : PaymentResult
{
}

public partial class VoidPaymentResult : PaymentResult
{
}

public partial class CancelRecurringPaymentResult : PaymentResult
{
}

/// <summary>
/// A payment plugin, offered at checkout; it takes the payment of a placed order.
/// </summary>
public partial interface IPaymentMethod : IPlugin
{
    Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest);
    Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest);
    Task<bool> HidePaymentMethodAsync(IList<ShoppingCartItem> cart);
    Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart);
    Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest);
    Task<RefundPaymentResult> RefundAsync(RefundPaymentRequest refundPaymentRequest);
    Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest);
    Task<ProcessPaymentResult> ProcessRecurringPaymentAsync(ProcessPaymentRequest processPaymentRequest);
    Task<CancelRecurringPaymentResult> CancelRecurringPaymentAsync(CancelRecurringPaymentRequest cancelPaymentRequest);
    Task<bool> CanRePostProcessPaymentAsync(Order order);
    Task<IList<string>> ValidatePaymentFormAsync(IFormCollection form);
    Task<ProcessPaymentRequest> GetPaymentInfoAsync(IFormCollection form);
    Type GetPublicViewComponent();
    Task<string> GetPaymentMethodDescriptionAsync();
    bool SupportCapture { get; }
    bool SupportPartiallyRefund { get; }
    bool SupportRefund { get; }
    bool SupportVoid { get; }
    RecurringPaymentType RecurringPaymentType { get; }
    PaymentMethodType PaymentMethodType { get; }
    bool SkipPaymentInfo { get; }
}

public interface IPaymentPluginManager
{
    Task<IList<IPaymentMethod>> LoadActivePluginsAsync(Customer? customer = null, int storeId = 0, int filterByCountryId = 0);
    Task<IPaymentMethod> LoadPluginBySystemNameAsync(string systemName);
}

/// <summary>
/// The installed payment plugins listed as active in PaymentSettings.
/// </summary>
public partial class PaymentPluginManager : IPaymentPluginManager
{
    private readonly IPluginService _pluginService;
    private readonly ISettingService _settingService;

    public PaymentPluginManager(IPluginService pluginService, ISettingService settingService)
    {
        _pluginService = pluginService;
        _settingService = settingService;
    }

    /// <summary>
    /// customer and filterByCountryId are ignored; nopCommerce also drops plugins restricted for
    /// that customer or store, or for that country.
    /// </summary>
    public virtual async Task<IList<IPaymentMethod>> LoadActivePluginsAsync(Customer? customer = null, int storeId = 0, int filterByCountryId = 0)
    {
        var active = (await _settingService.LoadSettingAsync<PaymentSettings>(storeId)).ActivePaymentMethodSystemNames;
        return (await _pluginService.GetPluginsAsync<IPaymentMethod>())
            .Where(p => active.Contains(p.PluginDescriptor.SystemName, StringComparer.InvariantCultureIgnoreCase)).ToList();
    }

    public virtual async Task<IPaymentMethod> LoadPluginBySystemNameAsync(string systemName) =>
        (await _pluginService.GetPluginsAsync<IPaymentMethod>())
        .FirstOrDefault(p => p.PluginDescriptor.SystemName.Equals(systemName, StringComparison.InvariantCultureIgnoreCase))!;
}

public interface IPaymentService
{
    string SerializeCustomValues(ProcessPaymentRequest request);
    Dictionary<string, object> DeserializeCustomValues(Order order);
}

public partial class PaymentService : IPaymentService
{
    /// <summary>
    /// The request's custom values as XML, kept on the order.
    /// </summary>
    public virtual string SerializeCustomValues(ProcessPaymentRequest request)
    {
        if (!request.CustomValues.Any())
            return null!;
        return new XElement("DictionarySerializer", request.CustomValues.Select(v =>
            new XElement("item", new XElement("key", v.Key), new XElement("value", v.Value?.ToString())))).ToString(SaveOptions.DisableFormatting);
    }

    public virtual Dictionary<string, object> DeserializeCustomValues(Order order)
    {
        if (string.IsNullOrWhiteSpace(order?.CustomValuesXml))
            return new Dictionary<string, object>();
        return XElement.Parse(order.CustomValuesXml).Elements("item")
            .ToDictionary(item => (string)item.Element("key")!, item => (object)(string)item.Element("value")!);
    }
}
