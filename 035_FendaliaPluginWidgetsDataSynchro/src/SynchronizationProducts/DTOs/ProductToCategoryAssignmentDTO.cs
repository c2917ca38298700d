/*
 * Pairs a product identifier with a category identifier, both as strings.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.DTOs
{
    public class ProductToCategoryAssignmentDTO
    {
        public string ProductId { get; set; }

        public string CategoryId { get; set; }
    }
}
