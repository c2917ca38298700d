/*
 * Customer details returned by the API, together with result fields, edit and delete flags, and
 * the customer's roles.
 */
using System;
using System.Collections.Generic;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Roles;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;

namespace Fendalia.Plugin.Misc.EshopManagerApi.DTOs.Customers;

public class CustomerResponseModel : ResultModel, IEditDeleteFlags
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Username { get; set; }
    public string TwoFactorAuthKey { get; set; }
    public string Email { get; set; }
    public int UserID { get; set; }
    public Guid UserMS5ID { get; set; }
    public int CustomerId { get; set; }
    public bool IsTwoAuthEnabled { get; set; }
    public string AribaIdentity { get; set; }
    public string Eshop { get; set; }
    public string CustomerName { get; set; }
    public bool IsActive { get; set; }
    public bool IsDeleted { get; set; }
    /// <summary>
    /// These two properties satisfy IEditDeleteFlags.
    /// </summary>
    public bool IsEditable { get; set; }
    public bool IsDeletable { get; set; }
    /// <summary>
    /// Starts as an empty list, so a customer without roles serializes as [] rather than null.
    /// </summary>
    public List<RoleModel> Roles { get; set; } = new();
}
