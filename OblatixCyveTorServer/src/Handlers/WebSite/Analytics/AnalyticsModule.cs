/*
 * Registers the analytics services with Autofac, one instance per lifetime scope. Reports resolved
 * in the same scope therefore share one AnalyticsService and one RangeServiceProvider.
 */
using Autofac;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroups;

namespace Oblatix.CyveTor.Server.Handlers.WebSite.Analytics;

public class AnalyticsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<AnalyticsService>().InstancePerLifetimeScope();
        builder.RegisterType<TopGroupsReports>().InstancePerLifetimeScope();
        builder.RegisterType<CategoriesReportService>().InstancePerLifetimeScope();
        builder.RegisterType<TopGroupsReportService>().InstancePerLifetimeScope();
        builder.RegisterType<ActiveDaysReport>().InstancePerLifetimeScope();
        builder.RegisterType<WorkFreeDayService>().InstancePerLifetimeScope();
        builder.RegisterType<RangeServiceProvider>().InstancePerLifetimeScope();
    }
}
