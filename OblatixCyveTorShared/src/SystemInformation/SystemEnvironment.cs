namespace Oblatix.CyveTor.Shared.SystemInformation
{
    /// <summary>
    /// The computer a request comes from; the request store holds it, and nothing reads its
    /// members yet.
    /// </summary>
    public class SystemEnvironment
    {
    }
}
