namespace Calmeno.Editor.Controls.Service
{
    /// <summary>
    /// The service command a ServiceControlContent has under way; None while it runs none.
    /// </summary>
    public enum TypeExecuteCommand
    {
        None
    }
}
