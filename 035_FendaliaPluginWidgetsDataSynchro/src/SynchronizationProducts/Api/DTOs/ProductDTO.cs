using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs
{
    /// <summary>
    /// One product record from the external system. The three required fields are checked only
    /// where data annotations are validated.
    /// </summary>
    public class ProductDTO
    {
        [Required]
        public string Name { get; set; }

        [Required]
        public string ExternalERPID { get; set; }

        [Required]
        public string PartNumber { get; set; }

        public string? Description { get; set; }

        public string? ImageID { get; set; }

        /// <summary>
        /// A single string rather than a list, so multiple identifiers must arrive packed into one
        /// value.
        /// </summary>
        public string? DocumentIds { get; set; }

        public string? PairCode { get; set; }

        public decimal? Price { get; set; }

        public decimal? OldPrice { get; set; }

        public int? StockQuantity { get; set; }

        /// <summary>
        /// Contains a dictionary of variant attributes, where each key represents the attribute name
        /// and the corresponding value denotes the attribute's value.
        /// </summary>
        public Dictionary<string, string> VariantAttributes { get; set; } = new Dictionary<string, string>();
    }
}
