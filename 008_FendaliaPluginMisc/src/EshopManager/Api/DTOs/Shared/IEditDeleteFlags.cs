/*
 * Contract for DTOs carrying settable editable and deletable boolean flags.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;

public interface IEditDeleteFlags
{
    bool IsEditable { get; set; }
    bool IsDeletable { get; set; }
}
