// Stand-in for the shop host's settings entity.
namespace Nop.Core.Domain.Configuration;

public partial class Setting : BaseEntity, Nop.Core.Domain.Localization.ILocalizedEntity
{
    public string Name { get; set; }
    public string Value { get; set; }
    public int StoreId { get; set; }
}
