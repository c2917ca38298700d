/*
 * Wraps a single product identifier string, which may be null.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.DTOs
{
    public sealed class ProductDocumentIDDTO
    {
        public string? ProductId { get; set; }
    }
}
