/*
 * Changes an active object's sidebar settings and its sidebar, popup and picture behaviours as one
 * undoable step. The caller sets ActiveObject to the object to change and ObjectMapList to the
 * markup to process, then calls Execute with another ActiveObject that carries the wanted values.
 * Both the old and the new values are kept in fields. When the new sidebar behaviour is Static, a
 * ProcessMarkup command hidden from history runs on ObjectMapList after the new values are
 * applied, and Undo and Redo drive that same command alongside their own changes.
 */
using Calmeno.Editor.ViewModel;
namespace Calmeno.Editor.Commands
{
    public class SidebarMarkup : AvsProjectUndoableCommandBase
    {
        /// <summary>
        /// Exists only when the new sidebar behaviour is Static. Every use is guarded by that same
        /// test, so it is never touched otherwise.
        /// </summary>
        private ProcessMarkup _processMarkupCommand;
        private ActiveObjectSidebarLocation _oldSidebarLocation;
        private EnableBehaviour _oldSidebarEnableBehaviour;
        private EnableBehaviour _oldPopupEnableBehaviour;
        private EnableBehaviour _oldImageEnableBehaviour;
        private int _oldSidebarSize;
        private VisualObjectSizeType _oldSidebarSizeType;
        private ActiveObjectSidebarLocation _newSidebarLocation;
        private EnableBehaviour _newSidebarEnableBehaviour;
        private EnableBehaviour _newPopupEnableBehaviour;
        private EnableBehaviour _newImageEnableBehaviour;
        private int _newSidebarSize;
        private VisualObjectSizeType _newSidebarSizeType;
        
        private Calmeno.Markup.ObjectMapList _objectMapList;
        public Calmeno.Markup.ObjectMapList ObjectMapList
        { get { return _objectMapList; } set { _objectMapList = value; } }
        
        private ActiveObject _activeObject;
        public ActiveObject ActiveObject
        {get { return _activeObject; } set { _activeObject = value; }}
        
        public override void Execute(object parameter)
        {
            // Old values are read from ActiveObject, which must be set before Execute.
            _oldSidebarLocation = ActiveObject.SidebarLocation;
            _oldSidebarSize = ActiveObject.SidebarSize;
            _oldSidebarSizeType = ActiveObject.SidebarSizeType;
            _oldSidebarEnableBehaviour = ActiveObject.SidebarBehaviour;
            _oldPopupEnableBehaviour = ActiveObject.PopupBehaviour;
            _oldImageEnableBehaviour = ActiveObject.PictureBehaviour;
            
            
            // Only the sidebar and behaviour properties of the parameter are read. Its other
            // values are ignored.
            var newValues = (ActiveObject)parameter;
            _newSidebarLocation = newValues.SidebarLocation;
            _newSidebarSize = newValues.SidebarSize;
            _newSidebarSizeType = newValues.SidebarSizeType;
            _newSidebarEnableBehaviour = newValues.SidebarBehaviour;
            _newPopupEnableBehaviour = newValues.PopupBehaviour;
            _newImageEnableBehaviour = newValues.PictureBehaviour;
            
            if (_newSidebarEnableBehaviour == EnableBehaviour.Static)
            {
                _processMarkupCommand = new ProcessMarkup();
                _processMarkupCommand._isNotVisibleToHistory = true;
            }
            base.Execute(parameter);
            ExecuteInternal();
            // ProcessMarkup runs after ExecuteInternal, so it works on an object that already
            // holds its new behaviours.
            if (_newSidebarEnableBehaviour == EnableBehaviour.Static)
            {
               _processMarkupCommand.Execute(ObjectMapList);
            }
        }

        private void ExecuteInternal()
        {
            if (ActiveObject != null)
            {
                ActiveObject.SidebarBehaviour = _newSidebarEnableBehaviour;
                ActiveObject.PopupBehaviour = _newPopupEnableBehaviour;
                ActiveObject.PictureBehaviour = _newImageEnableBehaviour;
                ActiveObject.SidebarLocation = _newSidebarLocation;
                ActiveObject.SidebarSize = _newSidebarSize;
                ActiveObject.SidebarSizeType = _newSidebarSizeType;
                // Assigning SelectedItem its current value runs its setter again after the
                // changes, so anything driven by that setter sees the updated object.
                AvsProject.ActiveObjects.SelectedItem = AvsProject.ActiveObjects.SelectedItem;
            }
        }

        public override void Undo()
        {
            ActiveObject.SidebarLocation = _oldSidebarLocation;
            ActiveObject.SidebarSize = _oldSidebarSize;
            ActiveObject.SidebarSizeType = _oldSidebarSizeType;
            ActiveObject.PopupBehaviour = _oldPopupEnableBehaviour;
            ActiveObject.PictureBehaviour = _oldImageEnableBehaviour;
            ActiveObject.SidebarBehaviour = _oldSidebarEnableBehaviour;

            // The object's old values are restored before the markup step is undone, which
            // reverses Execute's order.
            if (_newSidebarEnableBehaviour == EnableBehaviour.Static)
            {
                _processMarkupCommand.Undo();
            }
            AvsProject.ActiveObjects.SelectedItem = AvsProject.ActiveObjects.SelectedItem;
        }


        public override void Redo()
        {
            ExecuteInternal();
            if (_newSidebarEnableBehaviour == EnableBehaviour.Static)
            {
                _processMarkupCommand.Redo();
            }
        }
        /// <summary>
        /// The copy shares the ProcessMarkup instance and the target object with this one, but it
        /// does not copy ObjectMapList.
        /// </summary>
        public override AvsProjectUndoableCommandBase Clone()
        {
            return new SidebarMarkup
                       {
                         ActiveObject = ActiveObject,
                         _oldSidebarLocation = _oldSidebarLocation,
                         _oldSidebarSize = _oldSidebarSize,
                         _newSidebarLocation = _newSidebarLocation,
                         _newSidebarSize = _newSidebarSize,
                         _oldSidebarSizeType = _oldSidebarSizeType,
                         _newSidebarSizeType = _newSidebarSizeType,
                         _oldSidebarEnableBehaviour = _oldSidebarEnableBehaviour,
                         _newSidebarEnableBehaviour = _newSidebarEnableBehaviour,
                         _oldPopupEnableBehaviour = _oldPopupEnableBehaviour,
                         _newPopupEnableBehaviour = _newPopupEnableBehaviour,
                         _oldImageEnableBehaviour = _oldImageEnableBehaviour,
                         _newImageEnableBehaviour = _newImageEnableBehaviour,
                         _processMarkupCommand = _processMarkupCommand
                       };
        }

        /// <summary>
        /// Returns a fixed name, not anything about the object.
        /// </summary>
        public override string ToString()
        {
            return "ChangeSidebarParam";
        }
    }
}
