/*
 * Role data returned with a success flag and message: names, active state, and whether it may be
 * edited or deleted.
 */
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;

namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Roles;

public class RoleResponseModel : ResultModel, IEditDeleteFlags
{
    public int Id { get; set; }

    public string Name { get; set; }

    public string SystemName { get; set; }

    public bool Active { get; set; }
    public bool IsEditable { get; set; }
    public bool IsDeletable { get; set; }
}
