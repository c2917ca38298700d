namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;

/// <summary>
/// Represents a data transfer object (DTO) holding a product identifier.
/// </summary>
public sealed class ProductDocumentIDDTO
{
    /// <summary>
    /// The only field, so the payload is just a product identifier string.
    /// </summary>
    public string? ProductId { get; set; }
}
