/*
 * Reports a connection test: either success, or a failure carrying a message key plus format
 * arguments for that message.
 */
namespace Fendalia.Plugin.Shipping.PPL.Api.DTOs;

public sealed class TestConnectionResult
{
    public bool Ok { get; init; }
    public string? ErrorKey { get; init; }
    public object[]? ErrorArgs { get; init; }

    public static TestConnectionResult Success() => new() { Ok = true };
    public static TestConnectionResult Fail(string key, params object[] args) => new() { Ok = false, ErrorKey = key, ErrorArgs = args };
}
