// Stand-in for the maker's messaging library: a typed name for one request and its reply.
namespace Solribex.Framework.Aplicacao.Messaging.Requests;

/// <summary>
/// Names one request together with its request and reply types. Handlers are found by the id instance.
/// </summary>
public sealed class RequestId<TRequest, TResponse>(string name)
{
    public string Name { get; } = name;

    public override string ToString() => $"{Name} ({typeof(TRequest).Name} -> {typeof(TResponse).Name})";
}
