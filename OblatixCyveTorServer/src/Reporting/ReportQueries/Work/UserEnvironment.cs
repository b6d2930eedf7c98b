/*
 * Pairs a user id with an environment id. FilterForUserEnvironment matches both against a
 * timeline's owner and environment.
 */
namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

public record UserEnvironment(int UserId, string EnvironmentId);
