using Newtonsoft.Json;

namespace Fendalia.Plugin.Shipping.DPD.Api.DTO;

/// <summary>
/// Represents COD settings for a parcel in DPD API.
/// </summary>
public class CashOnDelivery
{
    /// <summary>
    /// Total COD amount in cents. Required.
    /// </summary>
    [JsonProperty("amountCents")]
    public int AmountCents { get; set; }

    /// <summary>
    /// Optional currency identifier.
    /// </summary>
    [JsonProperty("currency")]
    public string Currency { get; set; }

    /// <summary>
    /// Payment method string: CASH, CHECK, CARD, WIRE_TRANSFER, etc.
    /// </summary>
    [JsonProperty("payment")]
    public string Payment { get; set; }

    /// <summary>
    /// Bank account payload. Type: bank_account or savings_book (Rb).
    /// </summary>
    [JsonProperty("account")]
    public Account Account { get; set; }

    /// <summary>
    /// Variable symbol. Required when account.type == savings_book.
    /// </summary>
    [JsonProperty("variableSymbol")]
    public string VariableSymbol { get; set; }
}
