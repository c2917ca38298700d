// Stand-in for the shop host's event publisher contract; the publisher is in Nop.Services.Events.
namespace Nop.Core.Events;

public interface IEventPublisher
{
    Task PublishAsync<TEvent>(TEvent @event);
}
