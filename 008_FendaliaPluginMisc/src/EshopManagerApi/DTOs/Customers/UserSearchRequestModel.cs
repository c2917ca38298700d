/*
 * User search criteria. Because the class derives from LoginModel, it also carries Login and
 * Password.
 */
using System;

namespace Fendalia.Plugin.Misc.EshopManagerApi.DTOs.Customers;

public class UserSearchRequestModel : LoginModel
{
    public string Username { get; set; }
    public int UserID { get; set; }
    public Guid UserMS5ID { get; set; }
    public string AribaIdentity { get; set; }
}
