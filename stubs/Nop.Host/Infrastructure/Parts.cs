// Finds the parts (NNN_Folder/src/<SystemName>.csproj beside the solution), loads each one's
// assembly from its own output folder and maps /Plugins/<SystemName>/ to its src folder.
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using Nop.Services.Plugins;

namespace Nop.Host.Infrastructure;

public class Part
{
    public string SystemName { get; init; }
    public string SourceDirectory { get; init; }
    public string OutputDirectory { get; init; }
    public Assembly Assembly { get; init; }
}

public static class PartLoader
{
    private static readonly object Sync = new();
    private static List<Part>? _parts;

    public static IReadOnlyList<Part> Load(IConfiguration configuration)
    {
        lock (Sync)
        {
            if (_parts != null)
                return _parts;

            var root = configuration["Parts:Root"] ?? FindSolutionDirectory(AppContext.BaseDirectory);
            // The parts are built with the same configuration and framework as the host.
            var segments = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            var binSuffix = Path.Combine(segments[(Array.LastIndexOf(segments, "bin") + 1)..]);

            var parts = new List<Part>();
            foreach (var folder in Directory.GetDirectories(root, "???_*").Order())
            {
                var source = Path.Combine(folder, "src");
                var project = Directory.Exists(source) ? Directory.GetFiles(source, "*.csproj").SingleOrDefault() : null;
                if (project == null)
                    continue;
                var systemName = Path.GetFileNameWithoutExtension(project);
                var output = Path.Combine(source, "bin", binSuffix);
                var file = Path.Combine(output, systemName + ".dll");
                if (!File.Exists(file))
                    throw new FileNotFoundException($"Part {systemName} is not built", file);
                parts.Add(new Part { SystemName = systemName, SourceDirectory = source, OutputDirectory = output });
            }

            // A part, or a dependency of a part (another part, a package), comes from the part's
            // own output folder, else from any part's output folder.
            AssemblyLoadContext.Default.Resolving += (context, name) =>
                AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name)
                ?? parts.Where(p => p.SystemName == name.Name).Concat(parts)
                    .Select(p => Path.Combine(p.OutputDirectory, name.Name + ".dll")).Where(File.Exists)
                    .Select(context.LoadFromAssemblyPath).FirstOrDefault();

            // A part the program itself references (a shared library) is the program's copy.
            _parts = parts.Select(p => new Part
            {
                SystemName = p.SystemName,
                SourceDirectory = p.SourceDirectory,
                OutputDirectory = p.OutputDirectory,
                Assembly = Assembly.Load(new AssemblyName(p.SystemName))
            }).ToList();
            return _parts;
        }
    }

    /// <summary>
    /// As the host's plugin folders are, each part's output stands at {ContentRoot}/Plugins/{SystemName}
    /// (a link to the part's output folder), for parts that read their files from there.
    /// </summary>
    public static void LayOut(IEnumerable<Part> parts, string contentRoot)
    {
        foreach (var part in parts)
        {
            var link = new DirectoryInfo(Path.Combine(contentRoot, "Plugins", part.SystemName));
            var target = link.LinkTarget;
            if (target == part.OutputDirectory)
                continue;
            try
            {
                Directory.CreateDirectory(link.Parent!.FullName);
                if (target != null)
                    link.Delete();
                Directory.CreateSymbolicLink(link.FullName, part.OutputDirectory);
            }
            catch (IOException) when (new DirectoryInfo(link.FullName).LinkTarget == part.OutputDirectory)
            {
                // Another program started beside this one laid it out already.
            }
        }
    }

    private static string FindSolutionDirectory(string start)
    {
        for (var directory = new DirectoryInfo(start); directory != null; directory = directory.Parent)
            if (File.Exists(Path.Combine(directory.FullName, "Fendalia.sln")))
                return directory.FullName;
        throw new DirectoryNotFoundException("Fendalia.sln was not found above " + start);
    }

    public static IEnumerable<Type> TypesOf(this IEnumerable<Part> parts) =>
        parts.SelectMany(p => p.Assembly.GetTypes()).Where(t => t is { IsClass: true, IsAbstract: false });

    /// <summary>
    /// A descriptor for the part's plugin class, read from the part's plugin.json.
    /// </summary>
    public static PluginDescriptor? Descriptor(this Part part)
    {
        var pluginType = part.Assembly.GetTypes().FirstOrDefault(t => t is { IsClass: true, IsAbstract: false } && typeof(IPlugin).IsAssignableFrom(t));
        if (pluginType == null)
            return null;
        var json = Path.Combine(part.SourceDirectory, "plugin.json");
        var descriptor = File.Exists(json)
            ? JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(json), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!
            : new PluginDescriptor { SystemName = part.SystemName, FriendlyName = part.SystemName };
        descriptor.PluginType = pluginType;
        return descriptor;
    }
}

/// <summary>
/// Serves /Plugins/{SystemName}/... from the part's src folder (views, scripts, styles).
/// </summary>
public class PluginsFileProvider : IFileProvider
{
    private readonly Dictionary<string, PhysicalFileProvider> _providers;

    public PluginsFileProvider(IEnumerable<Part> parts)
    {
        _providers = parts.ToDictionary(p => p.SystemName, p => new PhysicalFileProvider(p.SourceDirectory), StringComparer.OrdinalIgnoreCase);
    }

    private (PhysicalFileProvider? Provider, string Path) Map(string subpath)
    {
        var segments = subpath.TrimStart('/').Split('/', 3);
        if (segments.Length < 2 || !segments[0].Equals("Plugins", StringComparison.OrdinalIgnoreCase) ||
            !_providers.TryGetValue(segments[1], out var provider))
            return (null, subpath);
        return (provider, segments.Length > 2 ? segments[2] : string.Empty);
    }

    public IFileInfo GetFileInfo(string subpath)
    {
        var (provider, path) = Map(subpath);
        return provider?.GetFileInfo(path) ?? new NotFoundFileInfo(subpath);
    }

    public IDirectoryContents GetDirectoryContents(string subpath)
    {
        var (provider, path) = Map(subpath);
        return provider?.GetDirectoryContents(path) ?? NotFoundDirectoryContents.Singleton;
    }

    public IChangeToken Watch(string filter)
    {
        var (provider, path) = Map(filter);
        return provider?.Watch(path) ?? NullChangeToken.Singleton;
    }
}
