/*
 * Service-type list that raises its own SelectedItemChanged whenever a SelectedItem property
 * change passes through.
 */
using System;

namespace Calmeno.Editor.ViewModel.Service
{
    public class ServiceTypesList:ItemList<ServiceType>
    {
        /// <summary>
        /// Hides the inherited event of the same name; the base event is still raised separately by
        /// the setter.
        /// </summary>
        public event EventHandler SelectedItemChanged;

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.PropertyName == "SelectedItem")
            {
                if (SelectedItemChanged != null)
                    SelectedItemChanged(this, EventArgs.Empty);
            }
        }
    }
}
