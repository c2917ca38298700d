/*
 * Lookup outcome sent to the browser: Ok fills Data with Success true, and Fail fills Message with
 * Success false.
 */
namespace Fendalia.Plugin.Misc.Ares.Api.DTOs;

public class AresLookupResult
{
    public bool Success { get; init; }
    public string? Message { get; init; }
    public object? Data { get; init; }

    public static AresLookupResult Ok(object data)
        => new() { Success = true, Data = data };

    public static AresLookupResult Fail(string message)
        => new() { Success = false, Message = message };
}
