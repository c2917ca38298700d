using Nop.Core.Infrastructure;

namespace Nop.Host.Infrastructure;

/// <summary>
/// Maps ~/Plugins/{SystemName}/... to the part's output folder, as the host's plugin folders are,
/// and any other ~/ path to the content root.
/// </summary>
public class NopFileProvider : INopFileProvider
{
    private readonly IWebHostEnvironment _environment;
    private readonly IReadOnlyList<Part> _parts;

    public NopFileProvider(IWebHostEnvironment environment, IReadOnlyList<Part> parts)
    {
        _environment = environment;
        _parts = parts;
    }

    public string MapPath(string path)
    {
        var relative = path.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar);
        var segments = relative.Split(Path.DirectorySeparatorChar, 3);
        var part = segments.Length > 1 && segments[0].Equals("Plugins", StringComparison.OrdinalIgnoreCase)
            ? _parts.FirstOrDefault(p => p.SystemName.Equals(segments[1], StringComparison.OrdinalIgnoreCase))
            : null;
        return part == null
            ? Path.Combine(_environment.ContentRootPath, relative)
            : Path.Combine(part.OutputDirectory, segments.Length > 2 ? segments[2] : string.Empty);
    }
}
