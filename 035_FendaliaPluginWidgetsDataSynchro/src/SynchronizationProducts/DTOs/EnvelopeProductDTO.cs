/*
 * XML shape of a product import: a root element named Envelope that holds the Products, Units and
 * Categories lists.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.DTOs
{
    [XmlRoot("Envelope")]
    public sealed class EnvelopeProductDTO
    {
        [XmlArray("Products")]
        [XmlArrayItem("Product")]
        public List<ProductDTO> Products { get; set; } = new List<ProductDTO>();

        [XmlArray("Units")]
        [XmlArrayItem("Unit")]
        public List<UnitDTO> Units { get; set; } = new List<UnitDTO>();

        /// <summary>
        /// This property has no array attributes, so XmlSerializer names the element Categories and
        /// names each item after its type.
        /// </summary>
        public List<ProductToCategoryAssignmentDTO> Categories { get; set; } = new List<ProductToCategoryAssignmentDTO>();
    }
}
