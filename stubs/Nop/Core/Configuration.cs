// Stand-in for the shop host's settings marker and startup contract.
namespace Nop.Core.Configuration
{
    /// <summary>
    /// A settings class: its properties are stored as "{Class}.{Property}" rows per store.
    /// </summary>
    public interface ISettings
    {
    }

    /// <summary>
    /// A section of the program's configuration, bound from the section named like the class.
    /// </summary>
    public partial interface IConfig
    {
        string Name => GetType().Name;
    }

    public partial class AppSettings
    {
        private readonly Dictionary<Type, IConfig> _configs = new();

        public AppSettings(IEnumerable<IConfig> configs)
        {
            foreach (var config in configs)
                _configs[config.GetType()] = config;
        }

        public TConfig Get<TConfig>() where TConfig : class, IConfig =>
            _configs.TryGetValue(typeof(TConfig), out var config) ? (TConfig)config : throw new NopException($"No configuration {typeof(TConfig).Name}");
    }

    public partial class AzureBlobConfig : IConfig
    {
        public bool Enabled { get; set; }
        public string ConnectionString { get; set; } = string.Empty;
        public string ContainerName { get; set; } = string.Empty;
    }
}

namespace Nop.Core.Infrastructure
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;

    /// <summary>
    /// Run by the host at start, in Order: ConfigureServices for all, then Configure for all.
    /// </summary>
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    /// <summary>
    /// The host's file access: MapPath turns a virtual path (~/...) into a physical one.
    /// </summary>
    public partial interface INopFileProvider
    {
        string MapPath(string path);
    }

    /// <summary>
    /// One instance of T for the whole program.
    /// </summary>
    public partial class Singleton<T>
    {
        public static T Instance { get; set; }
    }

    public partial interface IEngine
    {
        T Resolve<T>(IServiceScope? scope = null) where T : class;
        object Resolve(Type type, IServiceScope? scope = null);
    }

    /// <summary>
    /// The running engine: resolves services from the current request's scope, else from the
    /// given scope or the application's services.
    /// </summary>
    public static partial class EngineContext
    {
        public static IEngine Current { get; private set; }

        public static void Create(IServiceProvider services) => Current = new NopEngine(services);

        private sealed class NopEngine(IServiceProvider services) : IEngine
        {
            // Outside a request (at start, in a task) the engine's own long-lived scope serves.
            private readonly Lazy<IServiceScope> _engineScope = new(services.CreateScope);

            private IServiceProvider Provider(IServiceScope? scope) =>
                scope?.ServiceProvider ?? new Microsoft.AspNetCore.Http.HttpContextAccessor().HttpContext?.RequestServices ?? _engineScope.Value.ServiceProvider;

            public T Resolve<T>(IServiceScope? scope = null) where T : class => (T)Resolve(typeof(T), scope);

            public object Resolve(Type type, IServiceScope? scope = null) => Provider(scope).GetRequiredService(type);
        }
    }
}

namespace Nop.Core.Events
{
    public class EntityInsertedEvent<T> where T : BaseEntity
    {
        public EntityInsertedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public class EntityUpdatedEvent<T> where T : BaseEntity
    {
        public EntityUpdatedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public class EntityDeletedEvent<T> where T : BaseEntity
    {
        public EntityDeletedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }
}
