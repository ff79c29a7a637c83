// Stand-in for the maker's messaging library: the bus (requests, one-way messages, events).
using System.Runtime.ExceptionServices;

namespace Solribex.Framework.Aplicacao.Messaging;

/// <summary>
/// In-process bus. Requests go to the one handler registered for the request's runtime type, one-way
/// messages to the one handler registered for the message's type, and events to every handler
/// registered for the event type. Each registration returns an <see cref="IDisposable"/> that removes it.
/// </summary>
public class Bus
{
    private readonly object gate = new();
    private readonly Dictionary<Type, Registro> requestHandlers = new();
    private readonly Dictionary<Type, Registro> messageHandlers = new();
    private readonly Dictionary<object, Registro> idHandlers = new();
    private readonly Dictionary<Type, List<Registro>> eventHandlers = new();

    public Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var tipo = request.GetType();
        Registro? registro;
        lock (gate)
        {
            requestHandlers.TryGetValue(tipo, out registro);
        }

        if (registro is null)
        {
            throw new InvalidOperationException($"No handler is registered for the request {tipo.FullName}.");
        }

        if (registro.Handler is not Func<object, CancellationToken, Task<TResponse>> handler)
        {
            throw new InvalidOperationException(
                $"The handler registered for {tipo.FullName} does not reply {typeof(TResponse).FullName}.");
        }

        return handler(request, cancellationToken);
    }

    public IDisposable RegisterRequestHandler<TRequest, TResponse>(Func<TRequest, CancellationToken, Task<TResponse>> handler)
        where TRequest : IRequest<TResponse>
    {
        ArgumentNullException.ThrowIfNull(handler);
        Func<object, CancellationToken, Task<TResponse>> envolvido = (request, ct) => handler((TRequest)request, ct);
        return RegistrarUnico(requestHandlers, typeof(TRequest), envolvido, "request");
    }

    public Task SendAsync<TMessage>(TMessage message, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(message);
        var tipo = message.GetType();
        Registro? registro;
        lock (gate)
        {
            messageHandlers.TryGetValue(tipo, out registro);
        }

        if (registro is null)
        {
            throw new InvalidOperationException($"No handler is registered for the message {tipo.FullName}.");
        }

        return ((Func<object, CancellationToken, Task>)registro.Handler)(message, cancellationToken);
    }

    public IDisposable RegisterMessageHandler<TMessage>(Func<TMessage, CancellationToken, Task> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        Func<object, CancellationToken, Task> envolvido = (message, ct) => handler((TMessage)message, ct);
        return RegistrarUnico(messageHandlers, typeof(TMessage), envolvido, "message");
    }

    public IDisposable RegisterEventHandler<TEvent>(TransientEventMessageHandler<TEvent> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        var registro = new Registro(handler);
        lock (gate)
        {
            if (!eventHandlers.TryGetValue(typeof(TEvent), out var lista))
            {
                lista = new List<Registro>();
                eventHandlers.Add(typeof(TEvent), lista);
            }

            lista.Add(registro);
        }

        registro.AoLiberar = () =>
        {
            lock (gate)
            {
                if (eventHandlers.TryGetValue(typeof(TEvent), out var lista))
                {
                    lista.Remove(registro);
                }
            }
        };
        return registro;
    }

    /// <summary>
    /// Awaits, in registration order, every handler registered for <typeparamref name="TEvent"/> when the
    /// call starts. A handler that fails does not stop the others; the failures are thrown at the end.
    /// </summary>
    public async Task Publish<TEvent>(TEvent notification, CancellationToken cancellationToken = default)
    {
        Registro[] copia;
        lock (gate)
        {
            copia = eventHandlers.TryGetValue(typeof(TEvent), out var lista) ? lista.ToArray() : [];
        }

        List<Exception>? falhas = null;
        foreach (var registro in copia)
        {
            try
            {
                await ((TransientEventMessageHandler<TEvent>)registro.Handler)(notification, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                (falhas ??= new List<Exception>()).Add(e);
            }
        }

        if (falhas is { Count: 1 })
        {
            ExceptionDispatchInfo.Capture(falhas[0]).Throw();
        }

        if (falhas is not null)
        {
            throw new AggregateException(falhas);
        }
    }

    internal IDisposable RegisterById<TRequest, TResponse>(object id, Func<TRequest, CancellationToken, Task<TResponse>> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        return RegistrarUnico(idHandlers, id, handler, "request id");
    }

    internal Task<TResponse> HandleById<TRequest, TResponse>(object id, TRequest request, CancellationToken cancellationToken)
    {
        Registro? registro;
        lock (gate)
        {
            idHandlers.TryGetValue(id, out registro);
        }

        if (registro is null)
        {
            throw new InvalidOperationException($"No handler is registered for the request {id}.");
        }

        return ((Func<TRequest, CancellationToken, Task<TResponse>>)registro.Handler)(request, cancellationToken);
    }

    private IDisposable RegistrarUnico<TKey>(Dictionary<TKey, Registro> tabela, TKey chave, Delegate handler, string tipo)
        where TKey : notnull
    {
        var registro = new Registro(handler);
        lock (gate)
        {
            if (!tabela.TryAdd(chave, registro))
            {
                throw new InvalidOperationException($"A {tipo} handler is already registered for {chave}.");
            }
        }

        registro.AoLiberar = () =>
        {
            lock (gate)
            {
                if (tabela.TryGetValue(chave, out var atual) && ReferenceEquals(atual, registro))
                {
                    tabela.Remove(chave);
                }
            }
        };
        return registro;
    }

    private sealed class Registro(Delegate handler) : IDisposable
    {
        private int liberado;

        public Delegate Handler { get; } = handler;

        public Action? AoLiberar { get; set; }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref liberado, 1) == 0)
            {
                AoLiberar?.Invoke();
            }
        }
    }
}
