// Stand-in for OpenPop.NET's POP3 client: the members that part 013 calls (Connect, Authenticate,
// GetMessageUids, GetMessage, Disconnect), handing the protocol work on to MailKit's Pop3Client.
using MailKit.Security;
using OpenPop.Mime;

namespace OpenPop.Pop3;

public class Pop3Client : IDisposable
{
    private readonly MailKit.Net.Pop3.Pop3Client _client = new();

    public void Connect(string hostname, int port, bool useSsl) =>
        _client.Connect(hostname, port, useSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);

    public void Authenticate(string username, string password) => _client.Authenticate(username, password);

    /// <summary>
    /// The unique id of every message in the mailbox, in message-number order.
    /// </summary>
    public List<string> GetMessageUids() => _client.GetMessageUids().ToList();

    /// <summary>
    /// Downloads a message by its message number, counted from 1.
    /// </summary>
    public Message GetMessage(int messageNumber) => new(_client.GetMessage(messageNumber - 1));

    public void Disconnect()
    {
        if (_client.IsConnected)
            _client.Disconnect(true);
    }

    public void Dispose() => _client.Dispose();
}
