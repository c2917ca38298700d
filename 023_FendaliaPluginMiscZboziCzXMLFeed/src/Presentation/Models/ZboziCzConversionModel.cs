namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.Models;

/// <summary>
/// Represents a model for ZboziCz conversion data
/// </summary>
public class ZboziCzConversionModel
{
    /// <summary>
    /// Zbozi ID
    /// </summary>
    public int ZboziId { get; set; }
    
    /// <summary>
    /// Order ID from data source
    /// </summary>
    public string OrderId { get; set; }
    
    /// <summary>
    /// Total order amount
    /// </summary>
    public decimal Total { get; set; }
    
    /// <summary>
    /// Order status
    /// </summary>
    public string PaymentStatus { get; set; }
    
    /// <summary>
    /// True if this is a test order (for testing customer feedback integration)
    /// </summary>
    public bool IsSandbox { get; set; }
    
    /// <summary>
    /// Customer email
    /// </summary>
    public string Email { get; set; }
    
    /// <summary>
    /// Customer phone number
    /// </summary>
    public string Phone { get; set; }
    
    /// <summary>
    /// Customer country code
    /// </summary>
    public string Country { get; set; }
    
    /// <summary>
    /// Customer city
    /// </summary>
    public string City { get; set; }
    
    /// <summary>
    /// Customer street address
    /// </summary>
    public string Street { get; set; }
    
    /// <summary>
    /// Customer street number
    /// </summary>
    public string StreetNumber { get; set; }
    
    /// <summary>
    /// Customer ZIP code
    /// </summary>
    public string Zip { get; set; }
}
