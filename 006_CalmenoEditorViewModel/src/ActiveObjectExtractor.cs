using System.Collections.Generic;
using System.Linq;

namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Выбирает из активных объектов те, что несут собственную разметку.
    /// </summary>
    public static class ActiveObjectExtractor
    {
        public static IEnumerable<ActiveObject> Extract(ActiveObject activeObject)
        {
            return Extract(new[] { activeObject });
        }

        /// <summary>
        /// Returns the single objects among the given ones, in their order.
        /// </summary>
        public static IEnumerable<ActiveObject> Extract(this IEnumerable<ActiveObject> activeObjects)
        {
            return activeObjects.Where(activeObject => activeObject.Kind == ActiveObjectKind.Single);
        }
    }
}
