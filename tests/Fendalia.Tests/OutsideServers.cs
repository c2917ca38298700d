using System.Net.Sockets;

namespace Fendalia.Tests;

/// <summary>
/// The stand-ins of the outside servers (stubs/Outside), started once for the whole run on their
/// usual address unless something already answers there.
/// </summary>
public static class OutsideServers
{
    public const string Address = "http://127.0.0.1:5100";
    private static readonly Lazy<Task> Started = new(StartAsync);

    public static Task EnsureStartedAsync() => Started.Value;

    private static async Task StartAsync()
    {
        using (var probe = new TcpClient())
        {
            try
            {
                await probe.ConnectAsync("127.0.0.1", 5100);
                return;
            }
            catch (SocketException)
            {
            }
        }
        await Outside.Program.Create(Array.Empty<string>()).StartAsync();
    }
}
