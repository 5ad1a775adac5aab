// Stand-in for nopCommerce (written from the plug-in's calls): event publisher.
namespace Nop.Core.Events;

/// <summary>
/// Publishes events to their consumers.
/// </summary>
public partial interface IEventPublisher
{
    Task PublishAsync<TEvent>(TEvent @event);
}
