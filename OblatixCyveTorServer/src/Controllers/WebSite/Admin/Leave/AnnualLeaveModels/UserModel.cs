/*
 * Immutable record holding a user's numeric id, username and display name.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Leave.AnnualLeaveModels;

public record UserModel(int Id, string Username, string DisplayName);
