/*
 * Carries the current customer's user name, full name and email to the panel view.
 */
namespace Fendalia.Plugin.Widgets.SimpleUserAccount.Presentation.Models;

public class CustomerInfoModel
{
    public string UserName { get; set; }
    public string FullName { get; set; }
    public string Email { get; set; }
}
