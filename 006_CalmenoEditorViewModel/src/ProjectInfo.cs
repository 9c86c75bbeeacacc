namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Ход загрузки или сохранения проекта для строки состояния.
    /// </summary>
    public class ProjectInfo : ModelBase
    {
        private float _processLoadOrSave = -1;

        /// <summary>
        /// Доля выполненной работы от 0 до 1; -1 when nothing is being loaded or saved.
        /// </summary>
        public float ProcessLoadOrSave
        {
            get { return _processLoadOrSave; }
            set
            {
                _processLoadOrSave = value;
                OnPropertyChanged("ProcessLoadOrSave");
            }
        }

        private string _currentStatus;

        /// <summary>
        /// Текст состояния. The first letter of the name is the Cyrillic С, as every caller spells it.
        /// </summary>
        public string СurrentStatus
        {
            get { return _currentStatus; }
            set
            {
                _currentStatus = value;
                OnPropertyChanged("СurrentStatus");
            }
        }
    }
}
