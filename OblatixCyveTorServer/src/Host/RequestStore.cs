/*
 * Holds per-request state that middleware fills and later handlers read; IsDemoAdmin stays null
 * unless it is set.
 */
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Host
{
  public class RequestStore
  {
    public ServerUser User { get; set; }
    public SystemEnvironment Environment { get; set; }
    public bool? IsDemoAdmin { get; set; }
    public int DemoUserRole { get; set; }
  }
}
