/*
 * Keeps one editable copy of whichever active object is selected in the current project and turns
 * each edit of that copy into a property-change command on the selected object. When the project
 * changes, the proxy moves its SelectedItemChanged subscription to the new project's ActiveObjects
 * list. On each selection it loads the selected item's values into the copy, points the command at
 * that item and exposes the copy through ActiveObject. Edits raise PropertyChanged on the copy,
 * and the handler maps each one to a name-to-value dictionary for the command. The
 * _isSelectedActiveObjectChanging flag is set while the copy is loaded or cleared, so those writes
 * are not sent back as edits.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Calmeno.Editor.Commands;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls
{
    /// <summary>
    /// Derives from ModelBase for OnPropertyChanged, which the ActiveObject setter calls.
    /// </summary>
    public class ActiveObjectProxy:ModelBase
    {
        #region Events
            /// <summary>
            /// Raised with no arguments when the selection moves to an object with a different ID,
            /// and each time the selection is cleared; reloading the same ID does not raise it.
            /// </summary>
            public delegate void ActiveObjectChangedHandler();
            public event ActiveObjectChangedHandler ActiveObjectChanged;
        #endregion //Events

        #region Private Fields

        /// <summary>
        /// Project whose ActiveObjects list this proxy is subscribed to; null until the first
        /// project change arrives, or when that change carries a null sender.
        /// </summary>
        private AvsProject _currentProject;
        /// <summary>
        /// Working copy created once in the constructor and reused for every selection; its
        /// PropertyChanged drives the command, so its values must mirror the selected item whenever
        /// the flag is false.
        /// </summary>
        private ActiveObject _activeObject;
        /// <summary>
        /// ID of the last selected object, 0 when nothing is selected; each new selection is
        /// compared with it to decide whether ActiveObjectChanged is raised.
        /// </summary>
        private int _activeObjectId;
        /// <summary>
        /// Value returned by ActiveObject; this class sets it only to the working copy or to null.
        /// </summary>
        private ActiveObject _activeObjectProxy; // Данный прокси теперь только сигнализит мирку что пришли изменения по аоешке на площадке
        /// <summary>
        /// Command that applies a dictionary of property name to value; its ActiveObject target is
        /// switched to each newly selected item.
        /// </summary>
        private ChangeActiveObjectProperties _changeActiveObjectProperties;
        /// <summary>
        /// True only while the selection handler writes the copy through SetProperties or
        /// ResetProperties, so ActiveObject_PropertyChanged ignores those writes.
        /// </summary>
        private bool _isSelectedActiveObjectChanging;
        
        #endregion //Private Fields

        #region Public Fields

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, including a repeat of the same
        /// copy, so each selection produces a notification.
        /// </summary>
        public ActiveObject ActiveObject // По теме тут не только геттер
        {
            get { return _activeObjectProxy; }
            set
            {
                _activeObjectProxy = value;
                OnPropertyChanged("ActiveObject");
            }
        }

        #region Public Outfields

        /// <summary>
        /// Read-only view of the loading flag; it is still true while the ActiveObject notification
        /// for a new selection is raised, because the setter runs before the flag is cleared.
        /// </summary>
        public bool IsSelectedActiveObjectChanging
        {
            get { return _isSelectedActiveObjectChanging; }
        }
        #endregion //Public Outfields
        #endregion //Public Fields

        #region Construction
        /// <summary>
        /// The command is created before the project subscription, since a selection arriving
        /// through that subscription writes to the command.
        /// </summary>
        public ActiveObjectProxy()
        {
            _activeObject = ActiveObject.CreateSingle();
            _activeObject.PropertyChanged += ActiveObject_PropertyChanged;
            _changeActiveObjectProperties = new ChangeActiveObjectProperties();
            AvsProject.CurrentProjectChanged += AvsProject_CurrentProjectChanged;
        }
        #endregion //Construction
        #region Event Handlers

        /// <summary>
        /// Moves the SelectedItemChanged subscription from the previous project to the sender.
        /// Unsubscribing first keeps selections in the old project from reaching this proxy, and a
        /// null sender leaves no subscription. The copy is not reloaded here; it changes only when
        /// the new list raises its own selection event.
        /// </summary>
        private void AvsProject_CurrentProjectChanged(object sender, System.EventArgs e)
        {
            if (_currentProject != null)
            {
                _currentProject.ActiveObjects.SelectedItemChanged -= ActiveObjects_SelectedItemChanged;
            }
            _currentProject = (AvsProject)sender;
            if (_currentProject != null)
                _currentProject.ActiveObjects.SelectedItemChanged += ActiveObjects_SelectedItemChanged;
        }

        /// <summary>
        /// Ignores writes made during a reload; otherwise it sends the changed property's name with
        /// the copy's current value, e.g. setting Title to "Intro" executes the command with the
        /// single entry Title = "Intro".
        /// </summary>
        private void ActiveObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isSelectedActiveObjectChanging)
                return;

            var dictArguments = new Dictionary<string, object>();
            switch (e.PropertyName)
            {
                case "Description":
                    dictArguments.Add("Description", _activeObject.Description);
                    break;
                case "Title":
                    dictArguments.Add("Title", _activeObject.Title);
                    break;
                case "LinkInPopup":
                    dictArguments.Add("LinkInPopup", _activeObject.LinkInPopup);
                    break;
                case "LinkInPopupType":
                    dictArguments.Add("LinkInPopupType", _activeObject.LinkInPopupType);
                    // Changing the link type also sets the matching flag in the same command: Content
                    // gives false, Link and Service give true. Any other type sends the
                    // type alone.
                    switch (_activeObject.LinkInPopupType)
                    {
                        case ContentLinkType.Content:
                            dictArguments.Add("LinkInPopup",false);
                            break;
                        case ContentLinkType.Link:
                            dictArguments.Add("LinkInPopup",true);
                            break;
                        case ContentLinkType.Service:
                            dictArguments.Add("LinkInPopup", true );
                            break;
                    }
                    break;
                case "LinkInSidebar":
                    dictArguments.Add("LinkInSidebar", _activeObject.LinkInSidebar);
                    break;
                case "LinkInSidebarType":
                    dictArguments.Add("LinkInSidebarType", _activeObject.LinkInSidebarType);
                     // Same mapping as the popup link type: Content sends LinkInSidebar false,
                     // Link and Service send true, and any other type sends only
                     // LinkInSidebarType.
                     switch (_activeObject.LinkInSidebarType)
                     {
                        case ContentLinkType.Content:
                             dictArguments.Add("LinkInSidebar", false);
                            break;
                        case ContentLinkType.Link:
                            dictArguments.Add("LinkInSidebar", true);
                            break;
                        case ContentLinkType.Service:
                            dictArguments.Add("LinkInSidebar", true);
                            break;
                     }
                   break;
                case "PauseMouseBehaviour":
                    dictArguments.Add("PauseMouseBehaviour", _activeObject.PauseMouseBehaviour);
                    break;
                case "PopupContent":
                    dictArguments.Add("PopupContent", _activeObject.PopupContent);
                    break;
                case "PopupBehaviour":
                    dictArguments.Add("PopupBehaviour", _activeObject.PopupBehaviour);
                    break;
                case "PopupType":
                    dictArguments.Add("PopupType", _activeObject.PopupType);
                    break;
                case "PopupLeftTopX":
                    dictArguments.Add("PopupLeftTopX", _activeObject.PopupLeftTopX);
                    break;
                case "PopupLeftTopY":
                    dictArguments.Add("PopupLeftTopY", _activeObject.PopupLeftTopY);
                    break;
                case "PopupWidth":
                    dictArguments.Add("PopupWidth", _activeObject.PopupWidth);
                    break;
                case "PopupHeight":
                    dictArguments.Add("PopupHeight", _activeObject.PopupHeight);
                    break;
                case "PopupAnchorX":
                    dictArguments.Add("PopupAnchorX", _activeObject.PopupAnchorX);
                    break;
                case "PopupAnchorY":
                    dictArguments.Add("PopupAnchorY", _activeObject.PopupAnchorY);
                    break;
                case "PopupСloseButton":
                    dictArguments.Add("PopupСloseButton", _activeObject.PopupСloseButton);
                    break;
                case "PopupSizeType":
                    dictArguments.Add("PopupSizeType", _activeObject.PopupSizeType);
                    break;
                case "PopupColor":
                    dictArguments.Add("PopupColor", _activeObject.PopupColor);
                    break;
                case "Scenario":
                    dictArguments.Add("Scenario", _activeObject.Scenario);
                    break;
                case "SidebarContent":
                    dictArguments.Add("SidebarContent", _activeObject.SidebarContent);
                    break;
                case "SidebarBehaviour":
                    dictArguments.Add("SidebarBehaviour", _activeObject.SidebarBehaviour);
                    break;
                case "SidebarLocation":
                    dictArguments.Add("SidebarLocation", _activeObject.SidebarLocation);
                    break;
                case "SidebarSize":
                    dictArguments.Add("SidebarSize", _activeObject.SidebarSize);
                    break;
                case "SidebarSizeType":
                    dictArguments.Add("SidebarSizeType", _activeObject.SidebarSizeType);
                    break;
                case "SidebarTransparency":
                    dictArguments.Add("SidebarTransparency", _activeObject.SidebarTransparency);
                    break;
                case "SidebarСloseButton":
                    dictArguments.Add("SidebarСloseButton", _activeObject.SidebarСloseButton);
                    break;
                case "SidebarSplitter":
                    dictArguments.Add("SidebarSplitter", _activeObject.SidebarSplitter);
                    break;
                case "SidebarColor":
                    dictArguments.Add("SidebarColor", _activeObject.SidebarColor);
                    break;
                case "PictureBehaviour":
                    dictArguments.Add("PictureBehaviour", _activeObject.PictureBehaviour);
                    break;
                case "PictureContent":
                    dictArguments.Add("PictureContent", _activeObject.PictureContent);
                    break;
                case "PictureHeight":
                    dictArguments.Add("PictureHeight", _activeObject.PictureHeight);
                    break;
                case "PictureWidth":
                    dictArguments.Add("PictureWidth", _activeObject.PictureWidth);
                    break;
                case "PicturePosX":
                    dictArguments.Add("PicturePosX", _activeObject.PicturePosX);
                    break;
                case "PicturePosY":
                    dictArguments.Add("PicturePosY", _activeObject.PicturePosY);
                    break;
                case "MousePicture":
                    dictArguments.Add("MousePicture", _activeObject.MousePicture);
                    break;
                case "MousePictureHotShotX":
                    dictArguments.Add("MousePictureHotShotX", _activeObject.MousePictureHotShotX);
                    break;
                case "MousePictureHotShotY":
                    dictArguments.Add("MousePictureHotShotY", _activeObject.MousePictureHotShotY);
                    break;
                case "Type":
                    dictArguments.Add("Type", _activeObject.Type);
                    break;
                case "URL":
                    dictArguments.Add("URL", _activeObject.URL);
                    break;
                case "ToFrameNumber":
                    dictArguments.Add("ToFrameNumber", _activeObject.ToFrameNumber);
                    break;
            }
            // Runs for every edit that passes the flag check, including names not listed above,
            // which arrive as an empty dictionary.
            _changeActiveObjectProperties.Execute(dictArguments); // Здест первее имя, второе его значение
        }

        /// <summary>
        /// The sender is the subscribed list. A selected item is copied into the working copy and
        /// becomes the command target. An empty selection clears the copy and resets the stored ID
        /// to 0. A null sender only clears ActiveObject, keeping the stored ID and raising no
        /// event.
        /// </summary>
        private void ActiveObjects_SelectedItemChanged(object sender, System.EventArgs e)
        {
            if (sender != null)
            {
                
                var activeObjects = (ActiveObjectList)sender;

                if (activeObjects.SelectedItem != null)
                {
                    // Cast to int for comparison with the stored ID; e.g. with _activeObjectId 7,
                    // selecting 7 again reloads the copy silently, while selecting 9 stores 9 and
                    // raises ActiveObjectChanged.
                    var currentActiveObjectId =(int)activeObjects.SelectedItem.ID;
                    // Set before SetProperties so that none of the copied values is sent back as
                    // an edit.
                    _isSelectedActiveObjectChanging = true;
                    SetProperties(activeObjects.SelectedItem);
                    // The command targets the selected item until another one is selected; every
                    // edit of the copy is written to it.
                    _changeActiveObjectProperties.ActiveObject = activeObjects.SelectedItem;
                    ActiveObject = _activeObject;
                    _isSelectedActiveObjectChanging = false; // Чтоб сработало любое первое изменение
                    if (_activeObjectId!= currentActiveObjectId)
                    {   
                        _activeObjectId = currentActiveObjectId;
                        if (ActiveObjectChanged != null)
                            ActiveObjectChanged(); // Вызвался на изменении аоешки, но не на перетаскивании
                    }
                }
                else
                {
                    // The flag covers both the null assignment and ResetProperties, so the default
                    // values are not sent to the command, whose target still points at the
                    // previously selected item.
                    _isSelectedActiveObjectChanging = true;
                    ActiveObject = null;
                    ResetProperties();
                    _isSelectedActiveObjectChanging = false;
                    // Reset to 0 so the next selection of any nonzero ID raises
                    // ActiveObjectChanged, even when it is the same object as before.
                    _activeObjectId = 0;
                    if (ActiveObjectChanged != null)
                        ActiveObjectChanged();
                }
            }
            else
            {
                ActiveObject = null;
            }
        }
        #endregion //Event Handlers
        #region Private methods

        /// <summary>
        /// Loads default values into the copy when nothing is selected: empty strings, zero sizes
        /// and positions, None behaviours, Percent size types, a black popup color, a right-side
        /// sidebar, and close buttons and splitter on. Must run with the flag set, since each write
        /// raises PropertyChanged on the copy.
        /// </summary>
        private void ResetProperties()
        {
            _activeObject.Description = string.Empty;
            _activeObject.Title = string.Empty;
            _activeObject.LinkInPopup = false;
            _activeObject.LinkInSidebar = false;
            _activeObject.PopupContent = string.Empty;
            _activeObject.Scenario = null;
            _activeObject.SidebarContent = string.Empty;
            _activeObject.Type = ActiveObjectLinkType.Empty;
            _activeObject.URL = string.Empty;
            _activeObject.PauseMouseBehaviour = EnableBehaviour.None;
            _activeObject.PopupBehaviour = EnableBehaviour.None;
            _activeObject.SidebarBehaviour = EnableBehaviour.None;
            _activeObject.PopupType = ActiveObjectPopupType.Default;
            _activeObject.PopupLeftTopX = 0;
            _activeObject.PopupLeftTopY = 0;
            _activeObject.PopupWidth = 0;
            _activeObject.PopupHeight = 0;
            _activeObject.PopupAnchorX = 0;
            _activeObject.PopupAnchorY = 0;
            _activeObject.PopupSizeType = VisualObjectSizeType.Percent;
            _activeObject.PopupColor = System.Windows.Media.Colors.Black;
            _activeObject.SidebarLocation = ActiveObjectSidebarLocation.Right;
            _activeObject.SidebarSizeType = VisualObjectSizeType.Percent;
            _activeObject.SidebarSize = 0;
            _activeObject.PictureBehaviour = EnableBehaviour.None;
            _activeObject.PictureContent = string.Empty;
            _activeObject.PictureWidth = 0;
            _activeObject.PictureHeight = 0;
            _activeObject.PicturePosX = 0;
            _activeObject.PicturePosY = 0;
            _activeObject.MousePicture = string.Empty;
            _activeObject.SidebarTransparency = 0;
            _activeObject.PopupСloseButton = true;
            _activeObject.SidebarСloseButton = true;
            _activeObject.SidebarSplitter = true;
            _activeObject.ToFrameNumber = 0;
        }

        /// <summary>
        /// Copies the selected item's values into the working copy, one assignment per property.
        /// The caller must set the flag first, because each assignment raises PropertyChanged on
        /// the copy, and the two link-type writes would also send LinkInPopup or LinkInSidebar
        /// values.
        /// </summary>
        private void SetProperties(ActiveObject selectedActiveObject)
        {
            _activeObject.Description = selectedActiveObject.Description;
            _activeObject.Title = selectedActiveObject.Title;
            _activeObject.LinkInPopup = selectedActiveObject.LinkInPopup;
            _activeObject.LinkInSidebar = selectedActiveObject.LinkInSidebar;
            _activeObject.PopupContent = selectedActiveObject.PopupContent;
            _activeObject.Scenario = selectedActiveObject.Scenario;
            _activeObject.SidebarContent = selectedActiveObject.SidebarContent;
            _activeObject.Type = selectedActiveObject.Type;
            _activeObject.URL = selectedActiveObject.URL;
            _activeObject.PauseMouseBehaviour = selectedActiveObject.PauseMouseBehaviour;
            _activeObject.PopupBehaviour = selectedActiveObject.PopupBehaviour;
            _activeObject.SidebarBehaviour = selectedActiveObject.SidebarBehaviour;
            _activeObject.PopupType = selectedActiveObject.PopupType;
            _activeObject.PopupLeftTopX = selectedActiveObject.PopupLeftTopX;
            _activeObject.PopupLeftTopY = selectedActiveObject.PopupLeftTopY;
            _activeObject.PopupWidth = selectedActiveObject.PopupWidth;
            _activeObject.PopupHeight = selectedActiveObject.PopupHeight;
            _activeObject.PopupAnchorX = selectedActiveObject.PopupAnchorX;
            _activeObject.PopupAnchorY = selectedActiveObject.PopupAnchorY;
            _activeObject.PopupSizeType = selectedActiveObject.PopupSizeType;
            _activeObject.PopupColor = selectedActiveObject.PopupColor;
            _activeObject.SidebarLocation = selectedActiveObject.SidebarLocation;
            _activeObject.SidebarSizeType = selectedActiveObject.SidebarSizeType;
            _activeObject.SidebarSize = selectedActiveObject.SidebarSize;
            _activeObject.SidebarColor = selectedActiveObject.SidebarColor;
            _activeObject.PictureBehaviour = selectedActiveObject.PictureBehaviour;
            _activeObject.PictureContent = selectedActiveObject.PictureContent;
            _activeObject.PictureWidth = selectedActiveObject.PictureWidth;
            _activeObject.PictureHeight = selectedActiveObject.PictureHeight;
            _activeObject.PicturePosX = selectedActiveObject.PicturePosX;
            _activeObject.PicturePosY = selectedActiveObject.PicturePosY;
            _activeObject.MousePicture = selectedActiveObject.MousePicture;
            _activeObject.MousePictureHotShotX = selectedActiveObject.MousePictureHotShotX;
            _activeObject.MousePictureHotShotY = selectedActiveObject.MousePictureHotShotY;
            _activeObject.SidebarTransparency = selectedActiveObject.SidebarTransparency;
            _activeObject.PopupСloseButton = selectedActiveObject.PopupСloseButton;
            _activeObject.SidebarСloseButton = selectedActiveObject.SidebarСloseButton;
            _activeObject.SidebarSplitter = selectedActiveObject.SidebarSplitter;
            _activeObject.ToFrameNumber = selectedActiveObject.ToFrameNumber;
            _activeObject.LinkInPopupType = selectedActiveObject.LinkInPopupType; // Новиночки
            _activeObject.LinkInSidebarType = selectedActiveObject.LinkInSidebarType;
        }

        #endregion
    }
}
