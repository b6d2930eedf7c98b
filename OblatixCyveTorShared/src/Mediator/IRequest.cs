namespace Oblatix.CyveTor.Shared.Mediator
{
    /// <summary>
    /// A request that a <see cref="IRequestHandler{TRequest,TResponse}"/> answers with a
    /// <typeparamref name="TResponse"/>.
    /// </summary>
    public interface IRequest<TResponse>
    {
    }
}
