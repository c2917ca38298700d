using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models;

/// <inheritdoc />
public record PriceLevelModel : BaseNopModel
{
    /// <summary>
    /// Gets or sets the identifier
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the code
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// Gets or sets the price
    /// </summary>
    public decimal Price { get; set; }
}
