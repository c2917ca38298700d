namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.Models;

/// <summary>
/// Represents a model for customer feedback configuration
/// </summary>
public class CustomerFeedbackModel
{
    /// <summary>
    /// Customer feedback enabled
    /// </summary>
    public bool Enabled { get; set; }
    
    /// <summary>
    /// Text displayed next to the checkbox
    /// </summary>
    public string ConsentCheckboxMeaning { get; set; }
    
    /// <summary>
    /// Label text containing hyperlink to the page with conditions
    /// </summary>
    public string ConsentCheckboxLabel { get; set; }
}
