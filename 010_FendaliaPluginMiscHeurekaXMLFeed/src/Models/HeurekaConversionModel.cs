namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Models
{
    /// <summary>
    /// Carries one order's identifier, total and payment status for conversion reporting.
    /// </summary>
    public class HeurekaConversionModel
    {
        /// <summary>
        /// Gets or sets the order identifier
        /// </summary>
        public int OrderId { get; set; }
        /// <summary>
        /// The total is kept as a decimal so currency amounts are not rounded by floating point.
        /// </summary>
        public decimal Total { get; set; }
        /// <summary>
        /// Gets or sets the payment status
        /// </summary>
        public string PaymentStatus { get; set; }
    }
}
