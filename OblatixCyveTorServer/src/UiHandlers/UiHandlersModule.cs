using Autofac;
using Oblatix.CyveTor.Server.Workplaces;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Database;

namespace Oblatix.CyveTor.Server.UiHandlers;

/// <summary>
/// Registers every request handler of the program and what they use.
/// </summary>
public class UiHandlersModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(ThisAssembly).AsClosedTypesOf(typeof(IRequestHandler<,>)).InstancePerLifetimeScope();
        builder.RegisterType<ProductivityAssignmentsReader>().InstancePerLifetimeScope();
        builder.RegisterType<DayWorkplaceSummaryReader>().InstancePerLifetimeScope();
    }
}
