using Oblatix.CyveTor.Shared.ProductivityAndCategories.Database;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports;

/// <summary>
/// Request to get reports productivity and categories constraints
/// </summary>
[UiRequest(UiRequestAccess.PrivateContent)]
public record GetIsProductivityDefinedRequest : IRequest<GetIsProductivityDefinedResponse>;
/// <summary>
/// Response returning bool values if reports productivity and categories are defined or not
/// </summary>
/// <param name="IsProductivityDefined">
///  <c>true</c> if user productivity is defined
/// </param>
/// <param name="IsCategoriesDefined">
///  <c>true</c> if user categories are defined
/// </param>
public record GetIsProductivityDefinedResponse(bool IsProductivityDefined, bool IsCategoriesDefined);

/// <summary>
/// Handler get productivity and categories constraints
/// </summary>
/// <remarks>
/// Creates a new instance of <see cref="GetIsProductivityDefinedRequestHandler"/>.
/// </remarks>
/// <param name="productivityAssignmentsReader">Handler to get productivity and categories assignments</param>
public class GetIsProductivityDefinedRequestHandler(
    ProductivityAssignmentsReader productivityAssignmentsReader)
    : IRequestHandler<GetIsProductivityDefinedRequest, GetIsProductivityDefinedResponse>
{
    /// <summary>
    /// The request has no parameters. The response only copies the two flags from the productivity
    /// assignments the reader returns.
    /// </summary>
    public async Task<GetIsProductivityDefinedResponse> Handle(
        GetIsProductivityDefinedRequest request,
        CancellationToken cancellationToken)
    {
        var assignments =
            await productivityAssignmentsReader.GetAsync(cancellationToken).ConfigureAwait(false);

        // Both flags come from the same single read, so they always describe the same set of
        // assignments.
        return new GetIsProductivityDefinedResponse(assignments.IsProductivityDefined, assignments.IsCategoriesDefined);
    }
}
