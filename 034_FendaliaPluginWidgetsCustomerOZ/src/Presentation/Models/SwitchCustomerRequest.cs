namespace Fendalia.Plugin.Widgets.CustomerOZ.Presentation.Models;

/// <summary>
/// Request model received from the external OZ system to switch into a customer session.
/// </summary>
public class SwitchCustomerRequest
{
    /// <summary>
    /// Gets or sets the identifier of the target customer to open.
    /// </summary>
    public int CustomerId { get; set; }
}
