/*
 * Holds a single product identifier as a Guid, its only member.
 */
namespace Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;

public sealed class ProductDocumentIDDTO
{
    public Guid ProductId { get; set; }
}
