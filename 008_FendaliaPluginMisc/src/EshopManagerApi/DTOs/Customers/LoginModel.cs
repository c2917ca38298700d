/*
 * Carries a login name and password, along with the result fields it inherits.
 */
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;

namespace Fendalia.Plugin.Misc.EshopManagerApi.DTOs.Customers;

public class LoginModel : ResultModel
{
    public string Login { get; set; }
    public string Password { get; set; }
}
