namespace Oblatix.CyveTor.Server.Links
{
    /// <summary>
    /// The absolute addresses of the server's resources for the current request.
    /// </summary>
    public interface IUris
    {
        Uri Home { get; }
        Uri Token { get; }
        Uri AuthenticationType { get; }
    }
}
