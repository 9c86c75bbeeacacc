namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Базовый класс инструментов редактора; AvsProject.CurrentTool holds the selected one.
    /// </summary>
    public abstract class ToolBase : ModelBase
    {
    }
}
