/*
 * Creates one new active object, names and configures it from an ActiveObjectType parameter, then
 * adds it to the project's active objects and selects it. Execute builds the object once and keeps
 * it in _activeObject, so Undo removes and Redo re-adds that same instance rather than a fresh
 * one.
 */
using System;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Commands
{
    public class AddActiveObject : AvsProjectUndoableCommandBase
    {
        private ActiveObject _activeObject;
        private int _index;

        protected override void SetLocalization()
        {
            Extender.HistoryText = Resources.LocalizedStrings.ActiveObject_Add;
        }

        public override void Execute(object parameter)
        {
            _activeObject = ActiveObject.CreateSingle();
            _activeObject.PopupSizeType = VisualObjectSizeType.Percent;
            _activeObject.SidebarSizeType = VisualObjectSizeType.Percent;
            string caption = String.Empty;
            // The parameter must be a boxed ActiveObjectType, and anything else fails the unboxing
            // cast. A value outside the four cases leaves the title empty and every behaviour at
            // its CreateSingle default.
            switch ((ActiveObjectType)parameter)
            {
                case ActiveObjectType.Default:
                    caption = AvsProject.ActiveObjects.CreateActiveObjectUniqueName("Active Layout {0}");
                    break;
                // Each static variant has its own naming pattern and turns on only the matching
                // behaviour. The Default case changes no behaviour.
                case ActiveObjectType.StaticSidebar:
                    caption = AvsProject.ActiveObjects.CreateSidebarUniqueName("Sidebar {0}");
                    _activeObject.SidebarBehaviour = EnableBehaviour.Static;
                    break;
                case ActiveObjectType.StaticPopup:
                    caption = AvsProject.ActiveObjects.CreatePopupUniqueName("Popup {0}");
                    _activeObject.PopupBehaviour = EnableBehaviour.Static;
                    break;
                case ActiveObjectType.StaticPicture:
                    caption = AvsProject.ActiveObjects.CreatePictureUniqueName("Picture {0}");
                    _activeObject.PictureBehaviour = EnableBehaviour.Static;
                    break;

            }
            _activeObject.Title = caption;
            base.Execute(parameter);
            ExecuteInternal();
        }


        private void ExecuteInternal()
        {
            AvsProject.ActiveObjects.Add(_activeObject);
            AvsProject.ActiveObjects.SelectedItem = _activeObject;
        }
        /// <summary>
        /// Removes the instance created in Execute. A later Redo appends it again at the end of the
        /// list and reselects it.
        /// </summary>
        public override void Undo()
        {
            AvsProject.ActiveObjects.Remove(_activeObject);
        }



        public override void Redo()
        {
            ExecuteInternal();
        }

        public override AvsProjectUndoableCommandBase Clone()
        {
            return new AddActiveObject
                       {
                         _activeObject = _activeObject,
                         _index = AvsProject.ActiveObjects.IndexOf(_activeObject)
                       }; 
        }
    }
}
