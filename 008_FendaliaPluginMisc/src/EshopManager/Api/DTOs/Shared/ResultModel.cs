/*
 * Success flag and message shared by the API responses that derive from it.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;

public class ResultModel
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; }
}
