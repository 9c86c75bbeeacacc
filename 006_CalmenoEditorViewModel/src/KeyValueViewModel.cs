/*
 * Holds a key and a value as a pair for bindable selection lists; each setter stores the new value
 * and then raises a change notice with that property's name.
 */
namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Пара значение - подпись для списков выбора.
    /// </summary>
    public class KeyValueViewModel<TKey, TValue> : ModelBase
    {
        private TKey _key;

        private TValue _value;

        /// <summary>
        /// The constructor sets the fields directly, so the first pair raises no change notice.
        /// </summary>
        public KeyValueViewModel(TKey key, TValue value)
        {
            _key = key;
            _value = value;
        }

        public TKey Key
        {
            get { return _key; }
            set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }

        public TValue Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }
    }
}
