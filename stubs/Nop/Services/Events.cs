// Stand-in for the shop host's event publisher: an event reaches every registered consumer of
// its type, in the scope of the current request.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Nop.Core.Events;
using Nop.Services.Plugins;

namespace Nop.Services.Events;

public interface IConsumer<T>
{
    Task HandleEventAsync(T eventMessage);
}

public class EventPublisher : IEventPublisher
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<EventPublisher> _logger;
    private readonly PluginsInfo _pluginsInfo;

    public EventPublisher(IServiceProvider serviceProvider, ILogger<EventPublisher> logger, PluginsInfo pluginsInfo)
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
        _pluginsInfo = pluginsInfo;
    }

    public virtual async Task PublishAsync<TEvent>(TEvent @event)
    {
        foreach (var consumer in _serviceProvider.GetServices<IConsumer<TEvent>>())
        {
            // The consumers of a plugin that is not installed are not loaded.
            if (_pluginsInfo.PluginDescriptors.Any(d => !d.Installed && d.PluginType.Assembly == consumer!.GetType().Assembly))
                continue;

            // As in the host, a failing consumer is logged and the others still run.
            try
            {
                await consumer.HandleEventAsync(@event);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "{Consumer} failed on {Event}", consumer.GetType().FullName, typeof(TEvent).Name);
            }
        }
    }
}
