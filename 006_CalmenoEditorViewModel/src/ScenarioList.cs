namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Список сценариев проекта.
    /// </summary>
    public class ScenarioList : ItemList<Scenario>
    {
    }
}
