using System.Net.Sockets;

namespace Fendalia.Tests;

/// <summary>
/// The stand-ins of the outside servers (stubs/Outside), started once for the whole run on their
/// address (ports from FENDALIA_OUTSIDE_HTTP_PORT / _HTTPS_PORT, else 5100 / 5101) unless
/// something already answers there.
/// </summary>
public static class OutsideServers
{
    public static readonly string Address = $"http://127.0.0.1:{Outside.Program.HttpPort}";
    public static readonly string HttpsAddress = $"https://127.0.0.1:{Outside.Program.HttpsPort}";
    private static readonly Lazy<Task> Started = new(StartAsync);

    public static Task EnsureStartedAsync() => Started.Value;

    private static async Task StartAsync()
    {
        using (var probe = new TcpClient())
        {
            try
            {
                await probe.ConnectAsync("127.0.0.1", Outside.Program.HttpPort);
                return;
            }
            catch (SocketException)
            {
            }
        }
        await Outside.Program.Create(Array.Empty<string>()).StartAsync();
    }
}
