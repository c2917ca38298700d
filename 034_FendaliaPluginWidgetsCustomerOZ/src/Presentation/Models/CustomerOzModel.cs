using Nop.Core.Domain.Customers;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Presentation.Models;

/// <summary>
/// Model for rendering the "Return to OZ" button.
/// </summary>
public class CustomerOzModel
{
    /// <summary>
    /// Id and Email are not set by ReturnToOzButtonViewComponent. Only CompanyName is filled there.
    /// </summary>
    public int Id { get; set; }

    public string Email { get; set; }

    public string CompanyName { get; set; }
}
