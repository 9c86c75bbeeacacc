using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Активный объект: the marked region of the video with its link, popup, sidebar, picture and
    /// mouse settings. Popup and sidebar sizes are kept in pixels or in percent of the selected
    /// video's side, as PopupSizeType and SidebarSizeType say; positions are in video pixels.
    /// </summary>
    public abstract class ActiveObject : ModelBase, INamedEntity
    {
        #region ID

        private static volatile uint _idGenerator = 1;

        private static object _locker = new object();

        private uint _id;

        protected ActiveObject()
        {
            lock (_locker)
            {
                _id = _idGenerator;
                ++_idGenerator;
            }
        }

        /// <summary>
        /// Takes the given ID; later objects are numbered after it.
        /// </summary>
        protected ActiveObject(uint id)
        {
            _id = id;
            lock (_locker)
            {
                if (_id >= _idGenerator)
                    _idGenerator = _id + 1;
            }
        }

        internal static void ResetIDGenerator()
        {
            _idGenerator = 1;
        }

        public static ActiveObject CreateSingle()
        {
            return new ActiveSingleObject();
        }

        public static ActiveObject CreateSingle(uint id)
        {
            return new ActiveSingleObject(id);
        }

        /// <summary>
        /// Номер объекта; the markup refers to the object by it.
        /// </summary>
        public uint ID
        {
            get { return _id; }
        }

        public abstract ActiveObjectKind Kind { get; }

        #endregion

        #region Properties

        private string _title;

        /// <summary>
        /// Название объекта.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        private string _description;

        /// <summary>
        /// Описание объекта.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        private ActiveObjectLinkType _type;

        /// <summary>
        /// Вид ссылки объекта.
        /// </summary>
        public ActiveObjectLinkType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        private string _uRL;

        /// <summary>
        /// Адрес ссылки.
        /// </summary>
        public string URL
        {
            get { return _uRL; }
            set
            {
                _uRL = value;
                OnPropertyChanged("URL");
            }
        }

        private Scenario _scenario;

        /// <summary>
        /// Сценарий, который запускает ссылка.
        /// </summary>
        public Scenario Scenario
        {
            get { return _scenario; }
            set
            {
                _scenario = value;
                OnPropertyChanged("Scenario");
            }
        }

        private uint _toFrameNumber;

        /// <summary>
        /// Кадр, к которому ведет ссылка.
        /// </summary>
        public uint ToFrameNumber
        {
            get { return _toFrameNumber; }
            set
            {
                _toFrameNumber = value;
                OnPropertyChanged("ToFrameNumber");
            }
        }

        private EnableBehaviour _pauseMouseBehaviour;

        /// <summary>
        /// Когда видео встает на паузу под мышью.
        /// </summary>
        public EnableBehaviour PauseMouseBehaviour
        {
            get { return _pauseMouseBehaviour; }
            set
            {
                _pauseMouseBehaviour = value;
                OnPropertyChanged("PauseMouseBehaviour");
            }
        }

        private EnableBehaviour _popupBehaviour;

        /// <summary>
        /// Когда показывается всплывающее окно.
        /// </summary>
        public EnableBehaviour PopupBehaviour
        {
            get { return _popupBehaviour; }
            set
            {
                _popupBehaviour = value;
                OnPropertyChanged("PopupBehaviour");
            }
        }

        private ActiveObjectPopupType _popupType;

        /// <summary>
        /// Вид всплывающего окна.
        /// </summary>
        public ActiveObjectPopupType PopupType
        {
            get { return _popupType; }
            set
            {
                _popupType = value;
                OnPropertyChanged("PopupType");
            }
        }

        private VisualObjectSizeType _popupSizeType;

        /// <summary>
        /// Единицы ширины и высоты всплывающего окна.
        /// </summary>
        public VisualObjectSizeType PopupSizeType
        {
            get { return _popupSizeType; }
            set
            {
                _popupSizeType = value;
                OnPropertyChanged("PopupSizeType");
            }
        }

        private int _popupLeftTopX;

        /// <summary>
        /// Левый край всплывающего окна в пикселях видео.
        /// </summary>
        public int PopupLeftTopX
        {
            get { return _popupLeftTopX; }
            set
            {
                _popupLeftTopX = value;
                OnPropertyChanged("PopupLeftTopX");
            }
        }

        private int _popupLeftTopY;

        /// <summary>
        /// Верхний край всплывающего окна в пикселях видео.
        /// </summary>
        public int PopupLeftTopY
        {
            get { return _popupLeftTopY; }
            set
            {
                _popupLeftTopY = value;
                OnPropertyChanged("PopupLeftTopY");
            }
        }

        private int _popupWidth;

        /// <summary>
        /// Ширина всплывающего окна в единицах PopupSizeType.
        /// </summary>
        public int PopupWidth
        {
            get { return _popupWidth; }
            set
            {
                _popupWidth = value;
                OnPropertyChanged("PopupWidth");
            }
        }

        private int _popupHeight;

        /// <summary>
        /// Высота всплывающего окна в единицах PopupSizeType.
        /// </summary>
        public int PopupHeight
        {
            get { return _popupHeight; }
            set
            {
                _popupHeight = value;
                OnPropertyChanged("PopupHeight");
            }
        }

        private int _popupAnchorX;

        /// <summary>
        /// Точка, на которую указывает выноска, в пикселях видео.
        /// </summary>
        public int PopupAnchorX
        {
            get { return _popupAnchorX; }
            set
            {
                _popupAnchorX = value;
                OnPropertyChanged("PopupAnchorX");
            }
        }

        private int _popupAnchorY;

        /// <summary>
        /// Точка, на которую указывает выноска, в пикселях видео.
        /// </summary>
        public int PopupAnchorY
        {
            get { return _popupAnchorY; }
            set
            {
                _popupAnchorY = value;
                OnPropertyChanged("PopupAnchorY");
            }
        }

        private string _popupContent;

        /// <summary>
        /// Содержимое всплывающего окна.
        /// </summary>
        public string PopupContent
        {
            get { return _popupContent; }
            set
            {
                _popupContent = value;
                OnPropertyChanged("PopupContent");
            }
        }

        private Color _popupColor = Colors.Black;

        /// <summary>
        /// Цвет всплывающего окна.
        /// </summary>
        public Color PopupColor
        {
            get { return _popupColor; }
            set
            {
                _popupColor = value;
                OnPropertyChanged("PopupColor");
            }
        }

        private bool _popupСloseButton = true;

        /// <summary>
        /// Кнопка закрытия всплывающего окна. The first letter of Сlose is Cyrillic, as every caller spells it.
        /// </summary>
        public bool PopupСloseButton
        {
            get { return _popupСloseButton; }
            set
            {
                _popupСloseButton = value;
                OnPropertyChanged("PopupСloseButton");
            }
        }

        private bool _popupNoScrolling;

        /// <summary>
        /// Всплывающее окно без прокрутки.
        /// </summary>
        public bool PopupNoScrolling
        {
            get { return _popupNoScrolling; }
            set
            {
                _popupNoScrolling = value;
                OnPropertyChanged("PopupNoScrolling");
            }
        }

        private byte _popupDisplayTime;

        /// <summary>
        /// Время показа всплывающего окна; 0 means until it is closed.
        /// </summary>
        public byte PopupDisplayTime
        {
            get { return _popupDisplayTime; }
            set
            {
                _popupDisplayTime = value;
                OnPropertyChanged("PopupDisplayTime");
            }
        }

        private bool _linkInPopup;

        /// <summary>
        /// Всплывающее окно показывает ссылку.
        /// </summary>
        public bool LinkInPopup
        {
            get { return _linkInPopup; }
            set
            {
                _linkInPopup = value;
                OnPropertyChanged("LinkInPopup");
            }
        }

        private ContentLinkType _linkInPopupType;

        /// <summary>
        /// Вид содержимого всплывающего окна.
        /// </summary>
        public ContentLinkType LinkInPopupType
        {
            get { return _linkInPopupType; }
            set
            {
                _linkInPopupType = value;
                OnPropertyChanged("LinkInPopupType");
            }
        }

        private EnableBehaviour _sidebarBehaviour;

        /// <summary>
        /// Когда показывается боковая панель.
        /// </summary>
        public EnableBehaviour SidebarBehaviour
        {
            get { return _sidebarBehaviour; }
            set
            {
                _sidebarBehaviour = value;
                OnPropertyChanged("SidebarBehaviour");
            }
        }

        private ActiveObjectSidebarLocation _sidebarLocation;

        /// <summary>
        /// Край видео, у которого стоит боковая панель.
        /// </summary>
        public ActiveObjectSidebarLocation SidebarLocation
        {
            get { return _sidebarLocation; }
            set
            {
                _sidebarLocation = value;
                OnPropertyChanged("SidebarLocation");
            }
        }

        private int _sidebarSize;

        /// <summary>
        /// Размер боковой панели в единицах SidebarSizeType.
        /// </summary>
        public int SidebarSize
        {
            get { return _sidebarSize; }
            set
            {
                _sidebarSize = value;
                OnPropertyChanged("SidebarSize");
            }
        }

        private VisualObjectSizeType _sidebarSizeType;

        /// <summary>
        /// Единицы размера боковой панели.
        /// </summary>
        public VisualObjectSizeType SidebarSizeType
        {
            get { return _sidebarSizeType; }
            set
            {
                _sidebarSizeType = value;
                OnPropertyChanged("SidebarSizeType");
            }
        }

        private int _sidebarTransparency;

        /// <summary>
        /// Прозрачность боковой панели.
        /// </summary>
        public int SidebarTransparency
        {
            get { return _sidebarTransparency; }
            set
            {
                _sidebarTransparency = value;
                OnPropertyChanged("SidebarTransparency");
            }
        }

        private string _sidebarContent;

        /// <summary>
        /// Содержимое боковой панели.
        /// </summary>
        public string SidebarContent
        {
            get { return _sidebarContent; }
            set
            {
                _sidebarContent = value;
                OnPropertyChanged("SidebarContent");
            }
        }

        private Color _sidebarColor = Colors.Black;

        /// <summary>
        /// Цвет боковой панели.
        /// </summary>
        public Color SidebarColor
        {
            get { return _sidebarColor; }
            set
            {
                _sidebarColor = value;
                OnPropertyChanged("SidebarColor");
            }
        }

        private bool _sidebarСloseButton = true;

        /// <summary>
        /// Кнопка закрытия боковой панели. The first letter of Сlose is Cyrillic, as every caller spells it.
        /// </summary>
        public bool SidebarСloseButton
        {
            get { return _sidebarСloseButton; }
            set
            {
                _sidebarСloseButton = value;
                OnPropertyChanged("SidebarСloseButton");
            }
        }

        private bool _sidebarSplitter = true;

        /// <summary>
        /// Разделитель, которым меняют размер боковой панели.
        /// </summary>
        public bool SidebarSplitter
        {
            get { return _sidebarSplitter; }
            set
            {
                _sidebarSplitter = value;
                OnPropertyChanged("SidebarSplitter");
            }
        }

        private bool _sidebarNoScrolling;

        /// <summary>
        /// Боковая панель без прокрутки.
        /// </summary>
        public bool SidebarNoScrolling
        {
            get { return _sidebarNoScrolling; }
            set
            {
                _sidebarNoScrolling = value;
                OnPropertyChanged("SidebarNoScrolling");
            }
        }

        private byte _sidebarDisplayTime;

        /// <summary>
        /// Время показа боковой панели; 0 means until it is closed.
        /// </summary>
        public byte SidebarDisplayTime
        {
            get { return _sidebarDisplayTime; }
            set
            {
                _sidebarDisplayTime = value;
                OnPropertyChanged("SidebarDisplayTime");
            }
        }

        private bool _linkInSidebar;

        /// <summary>
        /// Боковая панель показывает ссылку.
        /// </summary>
        public bool LinkInSidebar
        {
            get { return _linkInSidebar; }
            set
            {
                _linkInSidebar = value;
                OnPropertyChanged("LinkInSidebar");
            }
        }

        private ContentLinkType _linkInSidebarType;

        /// <summary>
        /// Вид содержимого боковой панели.
        /// </summary>
        public ContentLinkType LinkInSidebarType
        {
            get { return _linkInSidebarType; }
            set
            {
                _linkInSidebarType = value;
                OnPropertyChanged("LinkInSidebarType");
            }
        }

        private EnableBehaviour _pictureBehaviour;

        /// <summary>
        /// Когда показывается картинка.
        /// </summary>
        public EnableBehaviour PictureBehaviour
        {
            get { return _pictureBehaviour; }
            set
            {
                _pictureBehaviour = value;
                OnPropertyChanged("PictureBehaviour");
            }
        }

        private string _pictureContent;

        /// <summary>
        /// Картинка объекта.
        /// </summary>
        public string PictureContent
        {
            get { return _pictureContent; }
            set
            {
                _pictureContent = value;
                OnPropertyChanged("PictureContent");
            }
        }

        private int _pictureWidth;

        /// <summary>
        /// Ширина картинки в пикселях видео.
        /// </summary>
        public int PictureWidth
        {
            get { return _pictureWidth; }
            set
            {
                _pictureWidth = value;
                OnPropertyChanged("PictureWidth");
            }
        }

        private int _pictureHeight;

        /// <summary>
        /// Высота картинки в пикселях видео.
        /// </summary>
        public int PictureHeight
        {
            get { return _pictureHeight; }
            set
            {
                _pictureHeight = value;
                OnPropertyChanged("PictureHeight");
            }
        }

        private int _picturePosX;

        /// <summary>
        /// Левый край картинки в пикселях видео.
        /// </summary>
        public int PicturePosX
        {
            get { return _picturePosX; }
            set
            {
                _picturePosX = value;
                OnPropertyChanged("PicturePosX");
            }
        }

        private int _picturePosY;

        /// <summary>
        /// Верхний край картинки в пикселях видео.
        /// </summary>
        public int PicturePosY
        {
            get { return _picturePosY; }
            set
            {
                _picturePosY = value;
                OnPropertyChanged("PicturePosY");
            }
        }

        private byte _pictureDisplayTime;

        /// <summary>
        /// Время показа картинки; 0 means until it is closed.
        /// </summary>
        public byte PictureDisplayTime
        {
            get { return _pictureDisplayTime; }
            set
            {
                _pictureDisplayTime = value;
                OnPropertyChanged("PictureDisplayTime");
            }
        }

        private bool _pictureСloseButton;

        /// <summary>
        /// Кнопка закрытия картинки. The first letter of Сlose is Cyrillic, as every caller spells it.
        /// </summary>
        public bool PictureСloseButton
        {
            get { return _pictureСloseButton; }
            set
            {
                _pictureСloseButton = value;
                OnPropertyChanged("PictureСloseButton");
            }
        }

        private string _mousePicture;

        /// <summary>
        /// Курсор над объектом.
        /// </summary>
        public string MousePicture
        {
            get { return _mousePicture; }
            set
            {
                _mousePicture = value;
                OnPropertyChanged("MousePicture");
            }
        }

        private byte _mousePictureHotShotX;

        /// <summary>
        /// Горячая точка курсора.
        /// </summary>
        public byte MousePictureHotShotX
        {
            get { return _mousePictureHotShotX; }
            set
            {
                _mousePictureHotShotX = value;
                OnPropertyChanged("MousePictureHotShotX");
            }
        }

        private byte _mousePictureHotShotY;

        /// <summary>
        /// Горячая точка курсора.
        /// </summary>
        public byte MousePictureHotShotY
        {
            get { return _mousePictureHotShotY; }
            set
            {
                _mousePictureHotShotY = value;
                OnPropertyChanged("MousePictureHotShotY");
            }
        }

        private bool _isNotBlocked = true;

        /// <summary>
        /// Объект можно изменять.
        /// </summary>
        public bool IsNotBlocked
        {
            get { return _isNotBlocked; }
            set
            {
                _isNotBlocked = value;
                OnPropertyChanged("IsNotBlocked");
            }
        }

        private bool _isEternal;

        /// <summary>
        /// Объект действует на всем видео.
        /// </summary>
        public bool IsEternal
        {
            get { return _isEternal; }
            set
            {
                _isEternal = value;
                OnPropertyChanged("IsEternal");
            }
        }

        private bool _isHiddenObject;

        /// <summary>
        /// Объект не виден в плеере.
        /// </summary>
        public bool IsHiddenObject
        {
            get { return _isHiddenObject; }
            set
            {
                _isHiddenObject = value;
                OnPropertyChanged("IsHiddenObject");
            }
        }

        private bool _hideTooltip;

        /// <summary>
        /// Плеер не показывает подсказку с названием.
        /// </summary>
        public bool HideTooltip
        {
            get { return _hideTooltip; }
            set
            {
                _hideTooltip = value;
                OnPropertyChanged("HideTooltip");
            }
        }

        #endregion

        #region Sizes

        /// <summary>
        /// Ширина или высота выбранного видеофайла в пикселях.
        /// </summary>
        public double GetVideoSideSize(Orientation orientation)
        {
            VideoFile video = AvsProject.CurrentProject != null ? AvsProject.CurrentProject.Videos.SelectedItem : null;
            if (orientation == Orientation.Horizontal)
                return video != null ? video.VideoWidth : VideoFileParameters.VideoWidth;
            return video != null ? video.VideoHeight : VideoFileParameters.VideoHeight;
        }

        public double ConvertSizePercentsToPixels(double percents, Orientation orientation)
        {
            return percents * GetVideoSideSize(orientation) / 100.0;
        }

        public int ConvertSizePercentsToPixels(int percents, Orientation orientation)
        {
            return (int)Math.Round(ConvertSizePercentsToPixels((double)percents, orientation));
        }

        /// <summary>
        /// With no video size known the result is 0.
        /// </summary>
        public double ConvertSizePixelsToPercents(double pixels, Orientation orientation)
        {
            double side = GetVideoSideSize(orientation);
            if (side == 0)
                return 0;
            return pixels * 100.0 / side;
        }

        public int ConvertSizePixelsToPercents(int pixels, Orientation orientation)
        {
            return (int)Math.Round(ConvertSizePixelsToPercents((double)pixels, orientation));
        }

        /// <summary>
        /// Switches the popup size to sizeType and converts PopupWidth and PopupHeight into it.
        /// </summary>
        public void ChangePopupSizeType(VisualObjectSizeType sizeType)
        {
            if (sizeType == VisualObjectSizeType.Percent)
            {
                PopupWidth = ConvertSizePixelsToPercents(PopupWidth, Orientation.Horizontal);
                PopupHeight = ConvertSizePixelsToPercents(PopupHeight, Orientation.Vertical);
            }
            else
            {
                PopupWidth = ConvertSizePercentsToPixels(PopupWidth, Orientation.Horizontal);
                PopupHeight = ConvertSizePercentsToPixels(PopupHeight, Orientation.Vertical);
            }
            PopupSizeType = sizeType;
        }

        /// <summary>
        /// Switches the sidebar size to sizeType and converts SidebarSize into it, against the
        /// video width for a left or right sidebar and the height for a top or bottom one.
        /// </summary>
        public void ChangeSideBarSizeType(VisualObjectSizeType sizeType)
        {
            Orientation orientation = SidebarLocation == ActiveObjectSidebarLocation.Top
                                      || SidebarLocation == ActiveObjectSidebarLocation.Bottom
                                          ? Orientation.Vertical
                                          : Orientation.Horizontal;
            if (sizeType == VisualObjectSizeType.Percent)
                SidebarSize = ConvertSizePixelsToPercents(SidebarSize, orientation);
            else
                SidebarSize = ConvertSizePercentsToPixels(SidebarSize, orientation);
            SidebarSizeType = sizeType;
        }

        /// <summary>
        /// Keeps the popup inside the video: a popup larger than the video is cut to its size and
        /// the top-left corner is moved so that the whole popup is in the frame.
        /// </summary>
        public void CheckPopupSize()
        {
            bool percent = PopupSizeType == VisualObjectSizeType.Percent;
            int width = percent ? ConvertSizePercentsToPixels(PopupWidth, Orientation.Horizontal) : PopupWidth;
            int height = percent ? ConvertSizePercentsToPixels(PopupHeight, Orientation.Vertical) : PopupHeight;
            int videoWidth = (int)GetVideoSideSize(Orientation.Horizontal);
            int videoHeight = (int)GetVideoSideSize(Orientation.Vertical);

            if (width > videoWidth)
            {
                width = videoWidth;
                PopupWidth = percent ? 100 : width;
            }
            if (height > videoHeight)
            {
                height = videoHeight;
                PopupHeight = percent ? 100 : height;
            }
            PopupLeftTopX = Clamp(PopupLeftTopX, videoWidth - width);
            PopupLeftTopY = Clamp(PopupLeftTopY, videoHeight - height);
        }

        /// <summary>
        /// Keeps the picture inside the video, as CheckPopupSize does for the popup.
        /// </summary>
        public void CheckPictureSize()
        {
            int videoWidth = (int)GetVideoSideSize(Orientation.Horizontal);
            int videoHeight = (int)GetVideoSideSize(Orientation.Vertical);

            if (PictureWidth > videoWidth)
                PictureWidth = videoWidth;
            if (PictureHeight > videoHeight)
                PictureHeight = videoHeight;
            PicturePosX = Clamp(PicturePosX, videoWidth - PictureWidth);
            PicturePosY = Clamp(PicturePosY, videoHeight - PictureHeight);
        }

        private static int Clamp(int value, int max)
        {
            if (value > max)
                value = max;
            if (value < 0)
                value = 0;
            return value;
        }

        #endregion

        #region INamedEntity Members

        string INamedEntity.EntityName
        {
            get { return Title; }
            set { Title = value; }
        }

        #endregion
    }
}
