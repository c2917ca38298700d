// Stand-in for the external file storage plug-in (not among these parts) that answers the hub
// queries Fendalia.FileStorage.IsEnabled, Save, Load, Delete and Update. It keeps each object as a
// file under one folder, the object key being its path there. The host turns it on with
// FolderFileStorage.Register(folder) and off with FolderFileStorage.Unregister().
using System.Text.Json;
using System.Text.Json.Serialization;
using Fendalia.Nop.Utils.SynchronizationHandlerRegistry;

namespace FileStorage;

public static class FolderFileStorage
{
    private static readonly JsonSerializerOptions Options = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
    private static readonly List<(string Key, SyncQueryHandlerDelegate Handler)> Registered = new();

    /// <summary>
    /// Answers the hub's file storage queries from the folder, replacing an earlier registration.
    /// </summary>
    public static void Register(string folder)
    {
        Unregister();
        Directory.CreateDirectory(folder);
        Add("Fendalia.FileStorage.IsEnabled", _ => new Response { Success = true, Enabled = true });
        Add("Fendalia.FileStorage.Save", request =>
            Write(folder, $"{request.ProductId ?? 0}/{Guid.NewGuid():N}{request.FileExtension}", request.BinaryData));
        Add("Fendalia.FileStorage.Update", request => Write(folder, request.ObjectKey, request.BinaryData));
        Add("Fendalia.FileStorage.Load", request =>
        {
            if (string.IsNullOrWhiteSpace(request.ObjectKey) || !File.Exists(Path.Combine(folder, request.ObjectKey)))
                return Failure($"Object '{request.ObjectKey}' was not found.");
            return new Response { Success = true, BinaryData = File.ReadAllBytes(Path.Combine(folder, request.ObjectKey)) };
        });
        Add("Fendalia.FileStorage.Delete", request =>
        {
            if (string.IsNullOrWhiteSpace(request.ObjectKey))
                return Failure("No object key.");
            File.Delete(Path.Combine(folder, request.ObjectKey));
            return new Response { Success = true };
        });
    }

    public static void Unregister()
    {
        lock (Registered)
        {
            foreach (var (key, handler) in Registered)
                HubSynchronizationRegistry.UnregisterQuery(key, handler);
            Registered.Clear();
        }
    }

    private static void Add(string key, Func<Request, Response> answer)
    {
        SyncQueryHandlerDelegate handler = (_, data, _) =>
        {
            var request = string.IsNullOrWhiteSpace(data) ? new Request() : JsonSerializer.Deserialize<Request>(data)!;
            return Task.FromResult(JsonSerializer.Serialize(answer(request), Options));
        };
        lock (Registered)
            Registered.Add((key, handler));
        HubSynchronizationRegistry.RegisterQuery(key, handler);
    }

    private static Response Write(string folder, string? objectKey, byte[]? content)
    {
        if (string.IsNullOrWhiteSpace(objectKey))
            return Failure("No object key.");
        if (content == null || content.Length == 0)
            return Failure("No content.");
        var path = Path.Combine(folder, objectKey);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, content);
        return new Response { Success = true, StoredExternally = true, ObjectKey = objectKey };
    }

    private static Response Failure(string message) => new() { Success = false, ErrorMessage = message };

    private class Request
    {
        public int? ProductId { get; set; }
        public string? FileExtension { get; set; }
        public string? ObjectKey { get; set; }
        public byte[]? BinaryData { get; set; }
    }

    private class Response
    {
        public bool Success { get; set; }
        public bool Enabled { get; set; }
        public bool StoredExternally { get; set; }
        public string? ObjectKey { get; set; }
        public byte[]? BinaryData { get; set; }
        public string? ErrorMessage { get; set; }
    }
}
