namespace Calmeno.Editor.Controls.Wpf.SidePanel
{
    /// <summary>
    /// The side of the PanelSet that holds its buttons.
    /// </summary>
    public enum PanelPosition
    {
        Left,
        Right
    }
}
