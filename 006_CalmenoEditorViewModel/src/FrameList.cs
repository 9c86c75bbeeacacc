using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Список разметок видеофайла. The Silent methods change the list without raising
    /// CollectionChanged; a batch of them ends with GenerateCollectionChanged, which raises one
    /// Reset.
    /// </summary>
    public class FrameList : ItemList<Frame>
    {
        /// <summary>
        /// Упорядочивает разметки по первому кадру и сообщает об этом одним Reset.
        /// </summary>
        public void Sort()
        {
            List<Frame> sorted = Items.OrderBy(frame => frame.StartVideoFrame).ToList();
            Items.Clear();
            foreach (Frame frame in sorted)
                Items.Add(frame);
            GenerateCollectionChanged();
        }

        public void AddSilent(Frame frame)
        {
            Items.Add(frame);
        }

        public bool RemoveSilent(Frame frame)
        {
            return Items.Remove(frame);
        }

        public void RemoveAtSilent(int index)
        {
            Items.RemoveAt(index);
        }

        /// <summary>
        /// Сообщает подписчикам, что список изменился целиком.
        /// </summary>
        public void GenerateCollectionChanged()
        {
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
