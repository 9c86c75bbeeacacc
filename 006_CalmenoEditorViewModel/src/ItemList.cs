/*
 * Observable collection of model items that also tracks one selected item. Each assignment of that
 * item raises a SelectedItem property change and then a SelectedItemChanged event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

namespace Calmeno.Editor.ViewModel
{
    public class ItemList<T>: ObservableCollection<T>
  where T: ModelBase
    {
        public event EventHandler SelectedItemChanged;
        private T _selectedItem;
        public T SelectedItem
        {
            get { return _selectedItem; }
            // Both notifications fire even when the same item is assigned again, and null is
            // accepted as a selection.
            set
            {
                _selectedItem = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("SelectedItem"));
                OnSelectedItemChanged();


            }
        }


        private void OnSelectedItemChanged()
        {
            if (SelectedItemChanged != null)
                SelectedItemChanged(this, EventArgs.Empty);
        }

    }
}
