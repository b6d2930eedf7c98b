/*
 * Dispatches UI requests by name through reflection. When the type loads, each marked request type
 * is paired with its closed IRequestHandler interface. Each POST looks up the name, deserializes
 * the body into the request type and resolves the handler from the service provider. It then
 * invokes Handle and returns the task's result as the response.
 */
using System.Reflection;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.UiHandlers;

/// <summary>
/// Runs the handler of a [UiRequest] record: POST ui-api/requests/{name of the record} with the
/// request as JSON, answered with the handler's response as JSON. Both access levels need a
/// signed-in user.
/// </summary>
[Route("ui-api/requests")]
public class UiRequestsController : Controller
{
    /// <summary>
    /// Keyed by the type's simple name, ignoring case; two marked types with the same name make
    /// ToDictionary throw, which fails the type initializer.
    /// </summary>
    private static readonly Dictionary<string, (Type Request, Type Handler)> Requests = typeof(UiRequestsController).Assembly.GetTypes()
        .Where(a => a.GetCustomAttribute<UiRequestAttribute>() != null)
        .SelectMany(a => a.GetInterfaces()
            .Where(b => b.IsGenericType && b.GetGenericTypeDefinition() == typeof(IRequest<>))
            .Select(b => (Request: a, Handler: typeof(IRequestHandler<,>).MakeGenericType(a, b.GetGenericArguments()[0]))))
        .ToDictionary(a => a.Request.Name, StringComparer.OrdinalIgnoreCase);

    private readonly IServiceProvider _serviceProvider;

    public UiRequestsController(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    [Authorize]
    [HttpPost("{requestName}")]
    public async Task<IActionResult> Post(string requestName, CancellationToken cancellationToken)
    {
        if (!Requests.TryGetValue(requestName, out var types))
            return NotFound();

        using var reader = new StreamReader(Request.Body);
        var body = await reader.ReadToEndAsync(cancellationToken);
        // An empty or blank body becomes {}, so a request without content still gets an instance
        // of the request type.
        var request = JsonConvert.DeserializeObject(string.IsNullOrWhiteSpace(body) ? "{}" : body, types.Request);

        var handler = _serviceProvider.GetRequiredService(types.Handler);
        var task = (Task)types.Handler.GetMethod("Handle")!.Invoke(handler, [request, cancellationToken])!;
        await task;

        // The result type is only known at run time, so Result is read by reflection from the
        // completed Task<T>.
        return Ok(task.GetType().GetProperty("Result")!.GetValue(task));
    }
}
