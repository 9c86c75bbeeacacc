namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Which part of an active object a service list fills.
    /// </summary>
    public enum ContentControlType
    {
        popup,
        sidebar,
        picture
    }
}
