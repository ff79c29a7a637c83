// Stand-in for the maker's messaging library: the event handler delegate.
namespace Solribex.Framework.Aplicacao.Messaging;

public delegate Task TransientEventMessageHandler<in TEvent>(TEvent notification, CancellationToken cancellationToken);
