// Stand-in for the shop host's search-engine-friendly name entity.
namespace Nop.Core.Domain.Seo;

/// <summary>
/// An entity reached by a search-engine-friendly name.
/// </summary>
public partial interface ISlugSupported
{
}

public partial class UrlRecord : BaseEntity
{
    public int EntityId { get; set; }
    public string EntityName { get; set; }
    public string Slug { get; set; }
    public bool IsActive { get; set; }
    public int LanguageId { get; set; }
}
