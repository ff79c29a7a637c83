// Stand-in for the maker's messaging library: the marker of a request and its reply type.
namespace Solribex.Framework.Aplicacao.Messaging;

/// <summary>
/// Marks a message sent with <see cref="Bus.Send{TResponse}"/>; <typeparamref name="TResponse"/> is its reply.
/// </summary>
public interface IRequest<TResponse>
{
}
