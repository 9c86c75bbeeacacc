using System;

namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Список активных объектов проекта.
    /// </summary>
    public class ActiveObjectList : ItemList<ActiveObject>
    {
        /// <summary>
        /// Assigns the selection again, so SelectedItemChanged reaches every subscriber even when
        /// the selected object itself is unchanged.
        /// </summary>
        public void OnSelectedItemChanged(object sender, EventArgs e)
        {
            SelectedItem = SelectedItem;
        }
    }
}
