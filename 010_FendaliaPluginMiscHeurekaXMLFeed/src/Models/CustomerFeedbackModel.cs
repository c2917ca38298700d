namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Models
{
    /// <summary>
    /// Bound to the admin form for the customer feedback option; it carries only the switch and the
    /// two consent texts.
    /// </summary>
    public class CustomerFeedbackModel
    {
        /// <summary>
        /// Gets or sets whether Customer Feedback generation is enabled
        /// </summary>
        public bool Enabled { get; set; }
        
        /// <summary>
        /// Gets or sets the consent checkbox meaning text
        /// </summary>
        public string ConsentCheckboxMeaning { get; set; }
        
        /// <summary>
        /// Gets or sets the consent checkbox label text
        /// </summary>
        public string ConsentCheckboxLabel { get; set; }
    }
}
