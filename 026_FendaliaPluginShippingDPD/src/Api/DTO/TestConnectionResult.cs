/*
 * Init-only connection-test outcome with two factories: Success sets only Ok, while Fail adds an
 * error key and format arguments.
 */
namespace Fendalia.Plugin.Shipping.DPD.Api.DTO;

public sealed class TestConnectionResult
{
    public bool Ok { get; init; }
    public string ErrorKey { get; init; }
    public object[] ErrorArgs { get; init; }

    public static TestConnectionResult Success() => new() { Ok = true };
    public static TestConnectionResult Fail(string key, params object[] args) => new() { Ok = false, ErrorKey = key, ErrorArgs = args };
}
