namespace Calmeno.Editor.Controls.Wpf.Tools
{
    /// <summary>
    /// Marks the draggable shape tools of NewTools (BaseTool); nothing calls through it yet.
    /// </summary>
    public interface BaseToolFace
    {
    }
}
