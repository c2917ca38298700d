/*
 * Request body for editing a customer: id, username, password, and active and deleted flags.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Customers;

public class CustomerEditRequestModel
{
    public int Id { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public bool IsActive { get; set; }
    public bool IsDeleted { get; set; }
}
