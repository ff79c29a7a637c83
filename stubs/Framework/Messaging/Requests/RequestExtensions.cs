// Stand-in for the maker's messaging library: requests sent and answered by a typed id.
namespace Solribex.Framework.Aplicacao.Messaging.Requests;

public static class RequestExtensions
{
    /// <summary>
    /// Sends the request the id names to the handler registered for that id and returns its reply.
    /// Throws <see cref="InvalidOperationException"/> when none is registered.
    /// </summary>
    public static Task<TResponse> HandleAsync<TRequest, TResponse>(this Bus bus, RequestId<TRequest, TResponse> id, TRequest request)
    {
        ArgumentNullException.ThrowIfNull(bus);
        ArgumentNullException.ThrowIfNull(id);
        return bus.HandleById<TRequest, TResponse>(id, request, CancellationToken.None);
    }

    public static IDisposable RegisterRequestHandler<TRequest, TResponse>(this Bus bus, RequestId<TRequest, TResponse> id,
        Func<TRequest, CancellationToken, Task<TResponse>> handler)
    {
        ArgumentNullException.ThrowIfNull(bus);
        ArgumentNullException.ThrowIfNull(id);
        return bus.RegisterById(id, handler);
    }
}
