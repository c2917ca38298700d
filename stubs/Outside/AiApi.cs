// Replaces the AI API (api.openai.com) that parts 032 and 033 call by a fixed address, under
// /ai: POST /v1/chat/completions answers choices[0].message.content with an HTML description
// made from the prompt it was sent (one paragraph a sentence, fenced as ```html as such models
// answer); POST /v1/images/generations answers data[0].b64_json with a PNG of the requested size,
// a gradient in two colours taken from the prompt. The bearer key must be one of
// Data/ai-api.json, else 401. Not the real service: no language or image model behind it.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Text.Unicode;

namespace Outside;

public class AiApi : IOutsideServer
{
    private static readonly HtmlEncoder Html = HtmlEncoder.Create(UnicodeRanges.All);

    private static IResult Error(int status, string message, string type) =>
        Results.Json(new { error = new { message, type } }, statusCode: status);

    private static bool KeyAccepted(HttpRequest request)
    {
        var keys = JsonNode.Parse(File.ReadAllText(Program.DataFile("ai-api.json")))!["keys"]!.AsArray();
        return keys.Any(key => request.Headers.Authorization.ToString() == $"Bearer {key}");
    }

    public void Map(WebApplication app)
    {
        app.MapPost("/ai/v1/chat/completions", (HttpRequest request, JsonObject body) =>
        {
            if (!KeyAccepted(request))
                return Error(401, "Incorrect API key provided.", "invalid_request_error");
            var prompt = body["messages"]?.AsArray().LastOrDefault(m => (string?)m?["role"] == "user")?["content"]?.ToString();
            if (string.IsNullOrWhiteSpace(prompt))
                return Error(400, "messages must hold a user message.", "invalid_request_error");

            var paragraphs = Regex.Split(prompt.Trim(), @"(?<=[.!?])\s+|\n+")
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => $"<p>{Html.Encode(s.Trim())}</p>");
            var content = "```html\n" + string.Join("\n", paragraphs) + "\n```";
            return Results.Json(new { choices = new[] { new { message = new { content } } } });
        });

        app.MapPost("/ai/v1/images/generations", (HttpRequest request, JsonObject body) =>
        {
            if (!KeyAccepted(request))
                return Error(401, "Incorrect API key provided.", "invalid_request_error");
            var prompt = (string?)body["prompt"];
            var size = Regex.Match((string?)body["size"] ?? "1024x1024", @"^(\d{2,4})x(\d{2,4})$");
            if (string.IsNullOrWhiteSpace(prompt) || !size.Success)
                return Error(400, "prompt and a size WIDTHxHEIGHT are required.", "invalid_request_error");

            var png = Gradient(int.Parse(size.Groups[1].Value), int.Parse(size.Groups[2].Value), SHA256.HashData(Encoding.UTF8.GetBytes(prompt)));
            return Results.Json(new { data = new[] { new { b64_json = Convert.ToBase64String(png) } } });
        });
    }

    /// <summary>
    /// An 8-bit RGB PNG, width x height, shading from the colour of bytes 0-2 of the seed at the top
    /// to that of bytes 3-5 at the bottom.
    /// </summary>
    private static byte[] Gradient(int width, int height, byte[] seed)
    {
        var pixels = new MemoryStream();
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, leaveOpen: true))
        {
            var row = new byte[1 + width * 3];
            for (var y = 0; y < height; y++)
            {
                for (var channel = 0; channel < 3; channel++)
                {
                    var value = (byte)(seed[channel] + (seed[channel + 3] - seed[channel]) * y / Math.Max(1, height - 1));
                    for (var x = 0; x < width; x++)
                        row[1 + x * 3 + channel] = value;
                }
                zlib.Write(row);
            }
        }

        var header = new byte[13];
        WriteBigEndian(header, 0, (uint)width);
        WriteBigEndian(header, 4, (uint)height);
        header[8] = 8; // bit depth
        header[9] = 2; // colour type RGB; compression, filter and interlace methods 0
        var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void Chunk(Stream png, string type, byte[] data)
    {
        var bytes = new byte[12 + data.Length];
        WriteBigEndian(bytes, 0, (uint)data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, bytes, 4);
        data.CopyTo(bytes, 8);
        WriteBigEndian(bytes, 8 + data.Length, Crc32(bytes.AsSpan(4, 4 + data.Length)));
        png.Write(bytes);
    }

    private static void WriteBigEndian(byte[] buffer, int offset, uint value)
    {
        for (var i = 0; i < 4; i++)
            buffer[offset + i] = (byte)(value >> (24 - 8 * i));
    }

    /// <summary>
    /// The CRC-32 (polynomial 0xEDB88320) over a chunk's type and data, as PNG asks.
    /// </summary>
    private static uint Crc32(ReadOnlySpan<byte> bytes)
    {
        var crc = 0xFFFFFFFFu;
        foreach (var b in bytes)
        {
            crc ^= b;
            for (var bit = 0; bit < 8; bit++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
        }
        return ~crc;
    }
}
