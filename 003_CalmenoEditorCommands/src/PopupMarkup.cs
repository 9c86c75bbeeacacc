/*
 * Undoable command that changes how an active object's popup looks and behaves. It covers popup
 * type, size, top-left corner, anchor point, and popup and sidebar behaviour. Execute reads the
 * old values from ActiveObject and the new ones from the ActiveObject passed as parameter, then
 * writes the new values. Undo restores the old ones, and Redo reapplies the new ones. When the new
 * popup behaviour is Static, it also runs a ProcessMarkup over ObjectMapList that is hidden from
 * history, and it forwards Undo and Redo to that command. Picture settings are not touched here.
 */
using Calmeno.Editor.ViewModel;
using Calmeno.Markup;
using Calmeno.Utilities;

namespace Calmeno.Editor.Commands
{
    public class PopupMarkup : AvsProjectUndoableCommandBase
    {
        #region Data

        /// <summary>
        /// Exists only after an Execute whose new popup behaviour was Static; every later use
        /// checks _newPopupBehaviour first.
        /// </summary>
        private ProcessMarkup _processMarkupCommand;

        ObjectMapList _objectMapList;
        ActiveObject _activeObject;

        #region Old values
        /// <summary>
        /// Captured from ActiveObject before anything is written, and restored by Undo.
        /// </summary>
        EnableBehaviour _oldPopupBehaviour;
        EnableBehaviour _oldSidebarBehaviour;
        EnableBehaviour _oldImageEnableBehaviour;

        ActiveObjectPopupType _oldPopupType;
        int _oldPopupWidth;
        int _oldPopupHeight;
        /// <summary>
        /// Popup top-left corner, kept separately from the anchor point below.
        /// </summary>
        int _oldLeftTopX;
        int _oldLeftTopY;

        /// <summary>
        /// Popup anchor point, read from PopupAnchorX and PopupAnchorY.
        /// </summary>
        int _oldPopupStartX;
        int _oldPopupStartY;

        #endregion // Old values

        #region New values
        /// <summary>
        /// Taken from the parameter object and written by ExecuteInternal on the first run and on
        /// every Redo.
        /// </summary>
        EnableBehaviour _newPopupBehaviour;
        EnableBehaviour _newSidebarBehaviour;
        EnableBehaviour _newImageEnableBehaviour;

        ActiveObjectPopupType _newPopupType;
        int _newPopupWidth;
        int _newPopupHeight;
        int _newLeftTopX;
        int _newLeftTopY;
       
        int _newPopupStartX;
        int _newPopupStartY;

        #endregion // New values

        #endregion // Data

        #region Properties

        public ObjectMapList ObjectMapList
        {
            get { return _objectMapList; }
            set { _objectMapList = value; }
        }

        public ActiveObject ActiveObject
        {
            get { return _activeObject; }
            set { _activeObject = value; }
        }

        #endregion // Properties

        #region AvsProjectUndoableCommandBase Overrides

        // Вызывает конвертер, выполняющий разметку изображений в сторону сервера
        public override void Execute(object parameter)
        {
            _oldPopupBehaviour = ActiveObject.PopupBehaviour;
            _oldSidebarBehaviour = ActiveObject.SidebarBehaviour;

            _oldPopupType = ActiveObject.PopupType;
            _oldPopupWidth = ActiveObject.PopupWidth;
            _oldPopupHeight = ActiveObject.PopupHeight;
            _oldLeftTopX = ActiveObject.PopupLeftTopX;
            _oldLeftTopY = ActiveObject.PopupLeftTopY;

            _oldPopupStartX = ActiveObject.PopupAnchorX;
            _oldPopupStartY = ActiveObject.PopupAnchorY;

            // A separate object carrying the requested values; ActiveObject is the one modified.
            ActiveObject activeObject = (ActiveObject)parameter;
            _newPopupBehaviour = activeObject.PopupBehaviour;
            _newSidebarBehaviour = activeObject.SidebarBehaviour;

            _newPopupType = activeObject.PopupType;
            _newPopupWidth = activeObject.PopupWidth;
            _newPopupHeight = activeObject.PopupHeight;
            _newLeftTopX = activeObject.PopupLeftTopX;
            _newLeftTopY = activeObject.PopupLeftTopY;

            _newPopupStartX = activeObject.PopupAnchorX;
            _newPopupStartY = activeObject.PopupAnchorY;

            // Reads the parameter's behaviour, which equals _newPopupBehaviour set just above, so
            // creation here matches the checks in Undo and Redo.
            if (activeObject.PopupBehaviour == EnableBehaviour.Static)
            {
                _processMarkupCommand = new ProcessMarkup();
                _processMarkupCommand._isNotVisibleToHistory = true;
            }

            // History is notified and the project marked changed before the values change.
            base.Execute(parameter);
            ExecuteInternal();
            if (activeObject.PopupBehaviour == EnableBehaviour.Static)
            {
                // Runs after the popup values are applied, so markup is produced from the new
                // layout.
                _processMarkupCommand.Execute(ObjectMapList);
            }
        }
        /// <summary>
        /// Writes only the popup and sidebar fields; the picture fields stay as they are.
        /// </summary>
        private void ExecuteInternal()
        {
            ActiveObject.PopupType = _newPopupType;
            ActiveObject.PopupWidth = _newPopupWidth;
            ActiveObject.PopupHeight = _newPopupHeight;
            ActiveObject.PopupLeftTopX = _newLeftTopX;
            ActiveObject.PopupLeftTopY = _newLeftTopY;

            ActiveObject.PopupAnchorX = _newPopupStartX;
            ActiveObject.PopupAnchorY = _newPopupStartY;

            ActiveObject.SidebarBehaviour = _newSidebarBehaviour;
            ActiveObject.PopupBehaviour = _newPopupBehaviour;

            // Reassigns the selection to itself so the selection setter runs again with the new
            // popup values.
            AvsProject.ActiveObjects.SelectedItem = AvsProject.ActiveObjects.SelectedItem;
        }

        // Восстановляет предыдущее значение---------------------
        public override void Undo()
        {
            // Restores every field that ExecuteInternal writes, in the same order, ending with the
            // two behaviours.
            ActiveObject.PopupType = _oldPopupType;
            ActiveObject.PopupWidth = _oldPopupWidth;
            ActiveObject.PopupHeight = _oldPopupHeight;
            ActiveObject.PopupLeftTopX = _oldLeftTopX;
            ActiveObject.PopupLeftTopY = _oldLeftTopY;

            ActiveObject.PopupAnchorX = _oldPopupStartX;
            ActiveObject.PopupAnchorY = _oldPopupStartY;

            ActiveObject.SidebarBehaviour = _oldSidebarBehaviour;
            ActiveObject.PopupBehaviour = _oldPopupBehaviour;

            AvsProject.ActiveObjects.SelectedItem = AvsProject.ActiveObjects.SelectedItem;

            // The markup is undone after the popup values are restored and the selection
            // reassigned.
            if (_newPopupBehaviour == EnableBehaviour.Static)
            {
                _processMarkupCommand.Undo();
            }
        }

        // Рэдо..............................................
        public override void Redo()
        {
            ExecuteInternal();
            if (_newPopupBehaviour == EnableBehaviour.Static)
            {
                _processMarkupCommand.Redo();
            }
        }

        // Клоним.....................................
        public override AvsProjectUndoableCommandBase Clone()
        {
            // The clone shares ObjectMapList, ActiveObject and the markup command by reference;
            // only the saved values are copied.
            return new PopupMarkup
            {
                ObjectMapList = ObjectMapList,
                ActiveObject = ActiveObject,

                _processMarkupCommand = _processMarkupCommand,

                _newPopupBehaviour = _newPopupBehaviour,
                _newPopupType = _newPopupType,
                _newPopupWidth = _newPopupWidth,
                _newPopupHeight = _newPopupHeight,
                _newPopupStartX = _newPopupStartX,
                _newPopupStartY = _newPopupStartY,
                _newLeftTopX = _newLeftTopX,
                _newLeftTopY = _newLeftTopY,
                _newSidebarBehaviour = _newSidebarBehaviour,

                _oldPopupBehaviour = _oldPopupBehaviour,
                _oldSidebarBehaviour = _oldSidebarBehaviour,
                _oldImageEnableBehaviour = _oldImageEnableBehaviour,
                _newImageEnableBehaviour = _newImageEnableBehaviour,

                _oldPopupType = _oldPopupType,
                _oldPopupWidth = _oldPopupWidth,
                _oldPopupHeight = _oldPopupHeight,
                _oldPopupStartX = _oldPopupStartX,
                _oldPopupStartY = _oldPopupStartY,
                _oldLeftTopX = _oldLeftTopX,
                _oldLeftTopY = _oldLeftTopY
            };
        }

        // Выводит имя класса......
        public override string ToString()
        {
            return string.Format("PopupMarkup");
        }

        #endregion // AvsProjectUndoableCommandBase Overrides
    }
}
