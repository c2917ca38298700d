/*
 * Fields for creating a role; it also inherits IsSuccess and Message from ResultModel.
 */
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;

namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Roles;

public class CreateRoleRequestModel : ResultModel
{
    public int Id { get; set; }

    public string Name { get; set; }

    public string SystemName { get; set; }

    public bool Active { get; set; }
}
