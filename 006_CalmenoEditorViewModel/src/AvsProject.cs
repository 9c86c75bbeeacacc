using System;

namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Открытый проект: видеофайлы с разметкой, активные объекты и сценарии.
    /// </summary>
    public class AvsProject : ModelBase
    {
        #region Current project

        private static AvsProject _currentProject;

        /// <summary>
        /// Raised after CurrentProject changes; the sender is the new project.
        /// </summary>
        public static event EventHandler CurrentProjectChanged;

        /// <summary>
        /// Проект, открытый в редакторе.
        /// </summary>
        public static AvsProject CurrentProject
        {
            get { return _currentProject; }
            set
            {
                _currentProject = value;
                EventHandler handler = CurrentProjectChanged;
                if (handler != null)
                    handler(value, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Создает пустой проект и делает его текущим.
        /// </summary>
        public static void CreateEmptyProject()
        {
            CreateEmptyProject((Uri)null);
        }

        /// <summary>
        /// Создает пустой проект и делает его текущим. Its one video is selected and is the start
        /// scenario's first file; its Uri is videoUri, or null until Add video sets it.
        /// Numbering of videos, scenarios and active objects starts again at 1.
        /// </summary>
        public static void CreateEmptyProject(Uri videoUri)
        {
            VideoFile.ResetIDGenerator();
            Scenario.ResetIDGenerator();
            ActiveObject.ResetIDGenerator();

            var project = new AvsProject();
            var video = new VideoFile { Uri = videoUri };
            project.Videos.Add(video);
            project.Videos.SelectedItem = video;
            project.StartScenario.FirstFile = video;
            CurrentProject = project;
        }

        #endregion

        #region Ctor

        public AvsProject()
        {
            _videos = new ItemList<VideoFile>();
            _activeObjects = new ActiveObjectList();
            _scenarios = new ScenarioList();
            _startScenario = new Scenario();
        }

        #endregion

        #region Properties

        private ItemList<VideoFile> _videos;

        /// <summary>
        /// Видеофайлы проекта.
        /// </summary>
        public ItemList<VideoFile> Videos
        {
            get { return _videos; }
        }

        private ActiveObjectList _activeObjects;

        /// <summary>
        /// Активные объекты проекта.
        /// </summary>
        public ActiveObjectList ActiveObjects
        {
            get { return _activeObjects; }
        }

        private ScenarioList _scenarios;

        /// <summary>
        /// Сценарии проекта, кроме стартового.
        /// </summary>
        public ScenarioList Scenarios
        {
            get { return _scenarios; }
        }

        private Scenario _startScenario;

        /// <summary>
        /// Стартовый сценарий.
        /// </summary>
        public Scenario StartScenario
        {
            get { return _startScenario; }
            set
            {
                _startScenario = value;
                OnPropertyChanged("StartScenario");
            }
        }

        private string _authors;

        public string Authors
        {
            get { return _authors; }
            set
            {
                _authors = value;
                OnPropertyChanged("Authors");
            }
        }

        private string _descriptions;

        public string Descriptions
        {
            get { return _descriptions; }
            set
            {
                _descriptions = value;
                OnPropertyChanged("Descriptions");
            }
        }

        private string _webProjectId;

        /// <summary>
        /// Номер проекта на сервере; empty while the project has not been published.
        /// </summary>
        public string WebProjectId
        {
            get { return _webProjectId; }
            set
            {
                _webProjectId = value;
                OnPropertyChanged("WebProjectId");
            }
        }

        private string _fileName;

        /// <summary>
        /// Файл, в который проект сохранен или из которого открыт.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        private bool _isChanged;

        /// <summary>
        /// Есть несохраненные изменения.
        /// </summary>
        public bool IsChanged
        {
            get { return _isChanged; }
            set
            {
                _isChanged = value;
                OnPropertyChanged("IsChanged");
            }
        }

        private ToolBase _currentTool;

        /// <summary>
        /// Инструмент, выбранный в редакторе.
        /// </summary>
        public ToolBase CurrentTool
        {
            get { return _currentTool; }
            set
            {
                _currentTool = value;
                OnPropertyChanged("CurrentTool");
            }
        }

        private object _selectedItem;

        /// <summary>
        /// Элемент проекта, выбранный последним (видеофайл, активный объект или сценарий).
        /// </summary>
        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        #endregion

        /// <summary>
        /// Делает активный объект выбранным элементом проекта; null clears the selection.
        /// </summary>
        public void OnSelectActiveObject(ActiveObject activeObject)
        {
            SelectedItem = activeObject;
        }
    }
}
