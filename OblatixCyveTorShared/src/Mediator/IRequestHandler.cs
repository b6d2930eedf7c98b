/*
 * Handles one request type, returning the response type that the request declares through
 * IRequest.
 */
namespace Oblatix.CyveTor.Shared.Mediator
{
    public interface IRequestHandler<in TRequest, TResponse> where TRequest : IRequest<TResponse>
    {
        Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken);
    }
}
