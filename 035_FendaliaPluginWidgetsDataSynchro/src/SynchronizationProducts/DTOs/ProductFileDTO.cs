using Fendalia.Plugin.Widgets.ProductAttachments.DTOs;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Schema;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.DTOs
{
    /// <summary>
    /// Attachments and images for a single product, identified by its external ERP identifier.
    /// </summary>
    public sealed class ProductFileDTO
    {
        /// <summary>
        /// Files are matched to a store product by this identifier, not by a store id.
        /// </summary>
        [Required]
        public string ExternalERPID { get; set; }

        /// <summary>
        /// Gets or sets the collection of product documents associated with the product.
        /// </summary>
        /// <remarks>
        /// This property is used to manage and store a list of documentation files
        /// that are related to the product. Each item in the collection represents
        /// a single document, encapsulated by the <see cref="ProductDocumentDTO"/> class.
        /// </remarks>
        public IEnumerable<ProductDocumentDTO> ProductFiles { get; set; }

        /// <summary>
        /// Gets or sets a collection of product images.
        /// Each item in the collection represents an individual product image, encapsulated by the <see cref="ImageDTO"/> class.
        /// </summary>
        public IEnumerable<ImageDTO> ProductImages { get; set; }

        /// <summary>
        /// Both collections start out empty rather than null, so a payload that omits them still
        /// enumerates safely.
        /// </summary>
        public ProductFileDTO()
        {
            ProductFiles = new List<ProductDocumentDTO>();
            ProductImages = new List<ImageDTO>();
        }
    }
}
