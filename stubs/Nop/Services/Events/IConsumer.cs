// Stand-in for nopCommerce (written from the plug-in's calls): event consumer contract.
namespace Nop.Services.Events;

/// <summary>
/// Handles events of type T published through the event publisher.
/// </summary>
public partial interface IConsumer<T>
{
    Task HandleEventAsync(T eventMessage);
}
