namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// The kind of a message page; nothing names its values yet.
    /// </summary>
    public enum UrlMessageType
    {
    }
}
