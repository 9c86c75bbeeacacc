/*
 * Undoable command that applies new picture, popup and sidebar behaviours, plus picture size and
 * position, to an active object. Execute takes the current values of ActiveObject as the old state
 * and the values carried by the parameter as the new state, then writes the new state. Undo writes
 * the old state back, and Redo writes the new state again. When the new picture behaviour is
 * Static, it also runs a hidden ProcessMarkup over ObjectMapList and forwards Undo and Redo to it.
 * ActiveObject must be set before Execute, and ObjectMapList too for the Static case.
 */
using Calmeno.Editor.ViewModel;
using Calmeno.Markup;
using Calmeno.Utilities;

namespace Calmeno.Editor.Commands
{
    /// <summary>
    /// Команда изменения разметки изображения активного объекта
    /// </summary>
    public class ImageMarkup : AvsProjectUndoableCommandBase
    {
        #region Data

        /// <summary>
        /// Created only when the new picture behaviour is Static and otherwise left null; Undo and
        /// Redo touch it only under the same condition.
        /// </summary>
        ProcessMarkup _processMarkupCommand;

        ObjectMapList _objectMapList;
        ActiveObject _activeObject;

        #region Old values
        /// <summary>
        /// Snapshot read from ActiveObject at the start of Execute and written back by Undo.
        /// </summary>
        EnableBehaviour _oldSidebarEnableBehaviour;
        EnableBehaviour _oldPopupEnableBehaviour;
        EnableBehaviour _oldPictureEnableBehaviour;

        int _oldPictureWidth;
        int _oldPictureHeight;
        int _oldPictureLeftTopX;
        int _oldPictureLeftTopY;

       
        #endregion // Old values

        #region New values

        /// <summary>
        /// Copied from the parameter in Execute and reapplied by ExecuteInternal on the first run
        /// and on every Redo.
        /// </summary>
        EnableBehaviour _newSidebarEnableBehaviour;
        EnableBehaviour _newPopupEnableBehaviour;
        EnableBehaviour _newPictureEnableBehaviour;

        int _newPictureWidth;
        int _newPictureHeight;
        int _newPictureLeftTopX;
        int _newPictureLeftTopY;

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

        // Выполняет вызов конвертера, выполняющего разметку изображения в сторону сервера 
        public override void Execute(object parameter)
        {
            _oldSidebarEnableBehaviour = ActiveObject.SidebarBehaviour;
            _oldPopupEnableBehaviour = ActiveObject.PopupBehaviour;
            _oldPictureEnableBehaviour = ActiveObject.PictureBehaviour;

            _oldPictureWidth = ActiveObject.PictureWidth;
            _oldPictureHeight = ActiveObject.PictureHeight;
            _oldPictureLeftTopX = ActiveObject.PicturePosX;
            _oldPictureLeftTopY = ActiveObject.PicturePosY;
         
            // The parameter only carries the requested values; the object actually changed is the
            // ActiveObject property.
            ActiveObject ao = (ActiveObject)parameter;
            _newSidebarEnableBehaviour = ao.SidebarBehaviour;
            _newPopupEnableBehaviour = ao.PopupBehaviour;
            _newPictureEnableBehaviour = ao.PictureBehaviour;

            _newPictureWidth = ao.PictureWidth;
            _newPictureHeight = ao.PictureHeight;
            _newPictureLeftTopX = ao.PicturePosX;
            _newPictureLeftTopY = ao.PicturePosY;


            if (_newPictureEnableBehaviour == EnableBehaviour.Static)
            {
                _processMarkupCommand = new ProcessMarkup();
                // Hidden from history so only this command is recorded; its Undo and Redo carry
                // the markup step along.
                _processMarkupCommand._isNotVisibleToHistory = true;
            }

            // Runs before any value changes, so the history handler sees the command before its
            // effect, and the project gets marked changed.
            base.Execute(parameter);
            ExecuteInternal();

            // Markup processing runs after the new values are in place, so it works on the updated
            // object.
            if (_newPictureEnableBehaviour == EnableBehaviour.Static)
            {
                // processMarkupCommand is undoable
                _processMarkupCommand.Execute(ObjectMapList);
            }
        }
        private void ExecuteInternal()
        {
            ActiveObject.SidebarBehaviour = _newSidebarEnableBehaviour;
            ActiveObject.PopupBehaviour = _newPopupEnableBehaviour;
            ActiveObject.PictureBehaviour = _newPictureEnableBehaviour;

            ActiveObject.PictureWidth = _newPictureWidth;
            ActiveObject.PictureHeight = _newPictureHeight;
            ActiveObject.PicturePosX = _newPictureLeftTopX;
            ActiveObject.PicturePosY = _newPictureLeftTopY;

            // Reassigns the selected item to itself, so whatever the selection setter does runs
            // again with the updated values.
            AvsProject.ActiveObjects.SelectedItem = AvsProject.ActiveObjects.SelectedItem;
        }

        // Метод восстановляет предыдущее значение
        public override void Undo()
        {

            ActiveObject.PopupBehaviour = _oldPopupEnableBehaviour;
            ActiveObject.SidebarBehaviour = _oldSidebarEnableBehaviour;
            ActiveObject.PictureBehaviour = _oldPictureEnableBehaviour;

            ActiveObject.PictureWidth = _oldPictureWidth;
            ActiveObject.PictureHeight = _oldPictureHeight;
            ActiveObject.PicturePosX = _oldPictureLeftTopX;
            ActiveObject.PicturePosY = _oldPictureLeftTopY;


            // Tests the new behaviour, not the old one, because the markup command exists only
            // when the new behaviour was Static.
            if (_newPictureEnableBehaviour == EnableBehaviour.Static)
            {
                _processMarkupCommand.Undo();
            }

            AvsProject.ActiveObjects.SelectedItem = AvsProject.ActiveObjects.SelectedItem;
        }

        // Метод повторения действия Redo................................
        public override void Redo()
        {
            ExecuteInternal();

            if (_newPictureEnableBehaviour == EnableBehaviour.Static)
            {
                _processMarkupCommand.Redo();
            }
        }


        // Клонирование......................
        public override AvsProjectUndoableCommandBase Clone()
        {
            // The copy shares the same ActiveObject and ProcessMarkup instances as this command
            // instead of duplicating them.
            return new ImageMarkup
            {
                ActiveObject = ActiveObject,

                _oldSidebarEnableBehaviour = _oldSidebarEnableBehaviour,
                _newSidebarEnableBehaviour = _newSidebarEnableBehaviour,
                _oldPopupEnableBehaviour = _oldPopupEnableBehaviour,
                _newPopupEnableBehaviour = _newPopupEnableBehaviour,

                _oldPictureEnableBehaviour = _oldPictureEnableBehaviour,
                _newPictureEnableBehaviour = _newPictureEnableBehaviour,

                _oldPictureWidth = _oldPictureWidth,
                _newPictureWidth = _newPictureWidth,
                _oldPictureHeight = _oldPictureHeight,
                _newPictureHeight = _newPictureHeight,
                _oldPictureLeftTopX = _oldPictureLeftTopX,
                _newPictureLeftTopX = _newPictureLeftTopX,
                _oldPictureLeftTopY = _oldPictureLeftTopY,
                _newPictureLeftTopY = _newPictureLeftTopY,

                _processMarkupCommand = _processMarkupCommand

            };
        }

        // Выводим имя
        public override string ToString()
        {
            return ("ImageMarkup");
        }        
        #endregion // AvsProjectUndoableCommandBase Overrides
    }
}
