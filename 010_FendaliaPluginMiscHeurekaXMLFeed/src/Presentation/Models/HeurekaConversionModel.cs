namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Models
{
    /// <summary>
    /// Data transfer object for Heureka conversion notifications
    /// </summary>
    public class HeurekaConversionModel
    {
        /// <summary>
        /// Order identifier
        /// </summary>
        public int OrderId { get; set; }

        /// <summary>
        /// Total order amount
        /// </summary>
        public decimal Total { get; set; }

        /// <summary>
        /// Payment status of the order
        /// </summary>
        public string PaymentStatus { get; set; }
    }
}
