namespace Oblatix.CyveTor.Shared.Ui
{
    /// <summary>
    /// Marks a request that the UI sends to ui-api/requests/{name of the request type}.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class UiRequestAttribute : Attribute
    {
        public UiRequestAttribute(UiRequestAccess access)
        {
            Access = access;
        }

        public UiRequestAccess Access { get; }
    }
}
