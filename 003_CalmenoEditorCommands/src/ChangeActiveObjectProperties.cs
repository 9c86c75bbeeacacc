/*
 * Applies a batch of named property changes to one ActiveObject and makes them undoable by
 * swapping between old and new values. Execute takes a dictionary that maps property names to new
 * values. It first reads the object's current values for the same names through SaveProperies,
 * then writes the new ones through SetPropertyValue. Undo and Redo each snapshot the present
 * values before writing the stored ones, then keep that snapshot, so the stored dictionary
 * alternates between the before and after states. SetPropertyValue is one name-keyed switch that
 * either reads or writes, depending on which of its arguments is the ActiveObject.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Calmeno.Editor.Commands.Resources;
using Calmeno.Log;
using Calmeno.Utilities;
using Calmeno.Editor.ViewModel;
using System.Windows.Media;

namespace Calmeno.Editor.Commands
{
    /// <summary>
    /// Команда "Изменение свойств активного объекта"
    /// </summary>
    public class ChangeActiveObjectProperties : AvsProjectUndoableCommandBase
    {
        /// <summary>
        /// The object that every read and write targets. It must be set, through ActiveObject or
        /// Clone, before Execute. Otherwise SetPropertyValue sees no ActiveObject in either
        /// argument and throws NotImplementedException.
        /// </summary>
        private ActiveObject _activeObject;
        /// <summary>
        /// Активный объект, для которого выполняется команда
        /// </summary>
        public ActiveObject ActiveObject
        {
            get { return _activeObject; }
            set { _activeObject = value; }
        }

        private Scenario _scenario;
        /// <summary>
        /// Holds the values to write on the next Undo or Redo. After Execute it holds the old
        /// values. Each Undo or Redo replaces it with a fresh snapshot of the values that call just
        /// overwrote.
        /// </summary>
        private Dictionary<string, object> _propertyValuePairs;


        protected override void SetLocalization()
        {
            Extender.HistoryText = LocalizedStrings.ActiveObject_ChangeProperties;
        }


        public override void Execute(object parameter)
        {
            // The parameter must be a Dictionary<string, object> whose keys are the property names
            // handled in SetPropertyValue. Any other type throws InvalidCastException.
            Dictionary<string, object> inputPairs = (Dictionary<string, object>)parameter;
            // Old values are read before base.Execute and before any write, so the snapshot shows
            // the object as it was. For example, input {Title: "B"} on an object titled "A" stores
            // {Title: "A"}.
            _propertyValuePairs = SaveProperies(inputPairs);

            base.Execute(parameter);
            ExecuteInternal(inputPairs);
        }


        private void ExecuteInternal(Dictionary<string, object> inputPairs)
        {
            foreach (KeyValuePair<string, object> keyValue in inputPairs)
            {
                object target = _activeObject;
                // Write mode: the new value is the source and the ActiveObject is the dest, which
                // makes SetPropertyValue take its second branch.
                SetPropertyValue(keyValue.Key, keyValue.Value, ref target);

                // A PopupContent, PictureContent or SidebarContent key ends the method right after
                // its own value is written. Keys enumerated after it are not applied here, and the
                // SelectedItem assignment below is not reached.
                switch (keyValue.Key)
                {
                    case "SidebarBehaviour":
                        Console.WriteLine(">>>>> ExecuteInternal SidebarBehaviour");
                        break;
                    case "PopupContent":
                        return;
                    case "PictureContent":
                        return;
                    case "SidebarContent":
                        return;
                }
            }

            // Reached only when the batch held none of the three content keys. It reselects the
            // changed object in the project's active-object list.
            AvsProject.ActiveObjects.SelectedItem = _activeObject;
        }

    
        /// <summary>
        /// Сохранение текущих свойств объекта.
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, object> SaveProperies(Dictionary<string, object> propertyValuePairs)
        {    
            // A new dictionary is built, so the caller's dictionary keeps its values and can still
            // be applied afterwards.
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> keyValue in propertyValuePairs)
            {
                object dest = null;
                // Read mode: with the ActiveObject as source and a null dest, the current property
                // value is copied into dest. A key that no case matches leaves dest null, so the
                // snapshot stores null for it.
                SetPropertyValue(keyValue.Key, ActiveObject, ref dest);
                dictionary.Add(keyValue.Key, dest);
            }

            return dictionary;
        }
        /// <summary>
        /// Задает заданному свойству нужное значение. 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="source"></param>
        /// <param name="dest"></param>
        private void SetPropertyValue(string key, object source, ref object dest)
        {
            // The direction is chosen by type: an ActiveObject source means read into dest,
            // otherwise an ActiveObject dest means write the source into it. If neither argument
            // is an ActiveObject, as when ActiveObject was never set, it throws. Keys match only
            // by exact, case-sensitive string comparison with the literals below.
            if (source is ActiveObject)
            {
                ActiveObject src = (ActiveObject)source;
                switch (key)
                {
                    case "Description":
                        dest = src.Description;
                        break;
                    case "Title":
                        dest = src.Title;
                        break;
                    case "LinkInPopup":
                        dest = src.LinkInPopup;
                        break;
                    case "LinkInPopupType":
                        dest = src.LinkInPopupType;
                        break;
                    case "LinkInSidebar":
                        dest = src.LinkInSidebar;
                        break;
                    case "LinkInSidebarType":
                        dest = src.LinkInSidebarType;
                        break;
                    case "PauseMouseBehaviour":
                        dest = src.PauseMouseBehaviour;
                        break;
                    case "PopupContent":
                        dest = src.PopupContent;
                        break;
                    case "PopupBehaviour":
                        dest = src.PopupBehaviour;
                        break;
                    case "Scenario":
                        dest = src.Scenario;
                        break;
                    case "SidebarContent":
                        dest = src.SidebarContent;
                        break;
                    case "SidebarBehaviour":
                        dest = src.SidebarBehaviour;
                        break;
                    case "PopupType":
                        dest = src.PopupType;
                        break;
                    case "PopupLeftTopX":
                        dest = src.PopupLeftTopX;
                        break;
                    case "PopupLeftTopY":
                        dest = src.PopupLeftTopY;
                        break;
                    case "PopupWidth":
                        dest = src.PopupWidth;
                        break;
                    case "PopupHeight":
                        dest = src.PopupHeight;
                        break;
                    case "PopupAnchorX":
                        dest = src.PopupAnchorX;
                        break;
                    case "PopupAnchorY":
                        dest = src.PopupAnchorY;
                        break;
                    case "PopupСloseButton":
                        dest = src.PopupСloseButton;
                        break;
                    case "PopupSizeType":
                        dest = src.PopupSizeType;
                        break;
                    case "PopupColor":
                        dest = src.PopupColor;
                        break;
                    case "SidebarLocation":
                        dest = src.SidebarLocation;
                        break;
                    case "SidebarSize":
                        dest = src.SidebarSize;
                        break;
                    case "SidebarTransparency":
                        dest = src.SidebarTransparency;
                        break;
                    case "SidebarСloseButton":
                        dest = src.SidebarСloseButton;
                        break;
                    case "SidebarSplitter":
                        dest = src.SidebarSplitter;
                        break;
                    case "SidebarColor":
                        dest = src.SidebarColor;
                        break;
                    case "SidebarSizeType":
                        dest = src.SidebarSizeType;
                        break;
                    case "PictureBehaviour":
                        dest = src.PictureBehaviour;
                        break;
                    case "PictureContent":
                        dest = src.PictureContent;
                        break;
                    case "PictureWidth":
                        dest = src.PictureWidth;
                        break;
                    case "PictureHeight":
                        dest = src.PictureHeight;
                        break;
                    case "PicturePosX":
                        dest = src.PicturePosX;
                        break;
                    case "PicturePosY":
                        dest = src.PicturePosY;
                        break;
                    case "MousePicture":
                        dest = src.MousePicture;
                        break;
                    case "MousePictureHotShotX":
                        dest = src.MousePictureHotShotX;
                        break;
                    case "MousePictureHotShotY":
                        dest = src.MousePictureHotShotY;
                        break;
                    case "Type":
                        dest = src.Type;
                        break;
                    case "ToFrameNumber":
                        dest = src.ToFrameNumber;
                        break;
                    case "URL":
                        dest = src.URL;
                        break;
                }
            }
            else if (dest is ActiveObject)
            {
                ActiveObject dst = (ActiveObject)dest;
                // Each direct cast must match the boxed type exactly, for example bool for
                // LinkInPopup and int for SidebarTransparency. A mismatch, or null for a
                // value-type property, throws. Properties written through Convert.ToInt32 accept
                // any convertible value instead: 12.6 becomes 13, the string "120" becomes 120,
                // and null becomes 0.
                switch (key)
                {
                    case "Description":
                        dst.Description = (string)source;
                        break;
                    case "Title":
                        dst.Title = (string)source;
                        break;
                    case "LinkInPopup":
                        dst.LinkInPopup = (bool)source;
                        break;
                    case "LinkInPopupType":
                        dst.LinkInPopupType = (ContentLinkType)source;
                        break;
                    case "LinkInSidebar":
                        dst.LinkInSidebar = (bool)source;
                        break;
                    case "LinkInSidebarType":
                        dst.LinkInSidebarType = (ContentLinkType)source;
                        break;
                    case "PauseMouseBehaviour":
                        dst.PauseMouseBehaviour = (EnableBehaviour)source;
                        break;
                    case "PopupContent":
                        dst.PopupContent = (string)source;
                        break;
                    case "PopupBehaviour":
                        dst.PopupBehaviour = (EnableBehaviour)source;
                        break;
                    case "Scenario":
                        dst.Scenario = (Scenario)source;
                        break;
                    case "SidebarContent":
                        dst.SidebarContent = (string)source;
                        break;
                    case "SidebarBehaviour":
                        dst.SidebarBehaviour = (EnableBehaviour)source;
                        break;
                    case "PopupType":
                        // Changing the popup type also sets the close button: on for Default or
                        // Transparent, off for every other type. If the same batch also holds a
                        // PopupСloseButton key, whichever is applied later wins.
                        dst.PopupType = (ActiveObjectPopupType)source;
                        if (dst.PopupType == ActiveObjectPopupType.Default || dst.PopupType == ActiveObjectPopupType.Transparent)
                        {
                            dst.PopupСloseButton = true;
                        }
                        else
                        {
                            dst.PopupСloseButton = false;
                        }
                        break;
                    case "PopupLeftTopX":
                        dst.PopupLeftTopX = Convert.ToInt32(source);
                        SetPopupSize(dst);
                        break;
                    case "PopupLeftTopY":
                        dst.PopupLeftTopY = Convert.ToInt32(source);
                        SetPopupSize(dst);
                        break;
                    case "PopupWidth":
                        dst.PopupWidth = Convert.ToInt32(source);
                        SetPopupSize(dst);
                        break;
                    case "PopupHeight":
                        dst.PopupHeight = Convert.ToInt32(source);
                        SetPopupSize(dst);
                        break;
                    case "PopupAnchorX":
                        dst.PopupAnchorX = Convert.ToInt32(source);
                        break;
                    case "PopupAnchorY":
                        dst.PopupAnchorY = Convert.ToInt32(source);
                        break;
                    case "PopupСloseButton":
                        dst.PopupСloseButton = (bool)source;
                        break;
                    case "PopupSizeType":
                        dst.PopupSizeType = (VisualObjectSizeType)source;
                        SetPopupSize(dst);
                        break;
                    case "PopupColor":
                        dst.PopupColor = (Color)source;
                        break;
                    case "SidebarLocation":
                        dst.SidebarLocation = (ActiveObjectSidebarLocation)source;
                        break;
                    case "SidebarSize":
                        dst.SidebarSize = Convert.ToInt32(source);
                        break;
                    case "SidebarSizeType":
                        dst.SidebarSizeType = (VisualObjectSizeType)source;
                        break;
                    case "SidebarTransparency":
                        dst.SidebarTransparency = (int)source;
                        break;
                    case "SidebarСloseButton":
                        dst.SidebarСloseButton = (bool)source;
                        break;
                    case "SidebarSplitter":
                        dst.SidebarSplitter = (bool)source;
                        break;
                    case "SidebarColor":
                        dst.SidebarColor = (Color)source;
                        break;
                    case "PictureBehaviour":
                        dst.PictureBehaviour = (EnableBehaviour)source;
                        break;
                    case "PictureContent":
                        dst.PictureContent = (string)source;
                        break;
                    case "PictureWidth":
                        dst.PictureWidth = Convert.ToInt32(source);
                        break;
                    case "PictureHeight":
                        dst.PictureHeight = Convert.ToInt32(source);
                        break;
                    case "PicturePosX":
                        dst.PicturePosX = Convert.ToInt32(source);
                        break;
                    case "PicturePosY":
                        dst.PicturePosY = Convert.ToInt32(source);
                        break;
                    case "MousePicture":
                        dst.MousePicture = (string)source;
                        break;
                    case "MousePictureHotShotX":
                        // Unboxing to byte needs a boxed byte. A boxed int such as 5 throws
                        // InvalidCastException even though the value would fit.
                        dst.MousePictureHotShotX = (byte)source;
                        break;
                    case "MousePictureHotShotY":
                        dst.MousePictureHotShotY = (byte)source;
                        break;
                    case "Type":
                        dst.Type = (ActiveObjectLinkType)source;
                        break;
                    case "ToFrameNumber":
                        // ToFrameNumber needs a boxed uint. A boxed int frame number fails this
                        // cast.
                        dst.ToFrameNumber = (uint)source;
                        break;
                    case "URL":
                        dst.URL = (string)source;
                        break;
                    default:
                        // Unknown keys are ignored on write. The read side stores null for them,
                        // so an undo writes that null back with no effect.
                        break;
                }
            }
            else
            {
                throw new NotImplementedException("Один из входных элементов должен быть экземпляром класса ActiveObject.");
            }
        }

        /// <summary>
        /// Toggles the object's scenario. With none and type Frame, it creates one,
        /// registers it in the project and attaches it. With one already attached, it removes it
        /// from the project and detaches it.
        /// </summary>
        private void AutomaticScenario(ActiveObject activeObject)
        {
            if (activeObject.Scenario == null)
            {
                if (activeObject.Type == ActiveObjectLinkType.Frame)
                {
                    _scenario = new Scenario();
                    ActiveObject obj = AvsProject.ActiveObjects.SelectedItem;
                    _scenario.Name = obj.Title + " Scenario";
                    _scenario.Description = "Automatic";
                    _scenario.FirstFile = AvsProject.StartScenario.FirstFile;
                    _scenario.FirstFrame = 0;
                    AvsProject.Scenarios.Add(_scenario);
                    activeObject.Scenario = _scenario;
                    AutoCreateScenarioCommand.UpdateCommandsInAutomaticScenario(_scenario);
                }
            }
            else
            {
                AvsProject.Scenarios.Remove(activeObject.Scenario);
                activeObject.Scenario = null;
            }
        }

        private void AutomaticListCommandInScenario(ActiveObject activeObject)
        {
            if (activeObject.Scenario != null)
            {
                AutoCreateScenarioCommand.UpdateCommandsInAutomaticScenario(activeObject.Scenario);
            }
        }

        private void SetPopupSize(ActiveObject activeObject)
        {
            VideoFile file = AvsProject.Videos.SelectedItem;

            if (file != null)
            {
                if (activeObject.PopupWidth != 0 && activeObject.PopupHeight != 0)
                {
                    ushort width = (ushort)file.VideoWidth;
                    int x = activeObject.PopupLeftTopX;
                    int y = activeObject.PopupLeftTopY;
                    ushort height = (ushort)file.VideoHeight;
                }
            }
        }

        private void SetSidebarSize(ActiveObject activeObject)
        {
            VideoFile file = AvsProject.Videos.SelectedItem;

            if (file != null)
            {
                if (activeObject.SidebarSize != 0)
                {
                    int size = activeObject.SidebarSize;

                    // Right and Left scale against the video width.
                    if (activeObject.SidebarLocation == ActiveObjectSidebarLocation.Right
                        || activeObject.SidebarLocation == ActiveObjectSidebarLocation.Left)
                    {

                        if (activeObject.SidebarSizeType == VisualObjectSizeType.Percent)
                            activeObject.SidebarSize = (int)(size * 100.0 / file.VideoWidth);
                        else
                            activeObject.SidebarSize = (int)(size * file.VideoWidth * 1.0 / 100);
                    }

                    // Bottom and Top scale against the video height.
                    if (activeObject.SidebarLocation == ActiveObjectSidebarLocation.Bottom
                        || activeObject.SidebarLocation == ActiveObjectSidebarLocation.Top)
                    {
                        if (activeObject.SidebarSizeType == VisualObjectSizeType.Percent)
                            activeObject.SidebarSize = (int)(size * 100.0 / file.VideoHeight);
                        else
                            activeObject.SidebarSize = (int)(size * file.VideoHeight * 1.0 / 100);
                    }
                }
            }
        }


        /// <summary>
        /// Snapshots the values now on the object, which are the ones Execute or Redo wrote, and
        /// then restores the stored ones. For example, after Title changed from "A" to "B", Undo
        /// stores {Title: "B"} and sets "A".
        /// </summary>
        public override void Undo()
        {
            Dictionary<string, object> dictionary = SaveProperies(_propertyValuePairs);
            // Unlike ExecuteInternal, this loop applies every key, including the content keys, and
            // the object is reselected after the loop.
            foreach (KeyValuePair<string, object> keyValue in _propertyValuePairs)
            {
                object target = _activeObject;
                SetPropertyValue(keyValue.Key, keyValue.Value, ref target);

                switch (keyValue.Key)
                {
                    case "SidebarBehaviour":
                        Console.WriteLine(">>>>> Undo() SidebarBehaviour");
                        break;
                    default:
                        continue;
                }
            }
            // The stored values are replaced rather than edited, so the next Redo writes back what
            // this Undo just overwrote.
            _propertyValuePairs = dictionary;

            AvsProject.ActiveObjects.SelectedItem = _activeObject;
        }

        /// <summary>
        /// Mirror of Undo: it snapshots the current values, applies the stored ones through
        /// ExecuteInternal, and keeps the snapshot. Continuing the example, Redo stores {Title:
        /// "A"} and sets "B".
        /// </summary>
        public override void Redo()
        {
            Dictionary<string, object> dictionary = SaveProperies(_propertyValuePairs);
            ExecuteInternal(_propertyValuePairs);
            _propertyValuePairs = dictionary;
        }

        public override AvsProjectUndoableCommandBase Clone()
        {
            // The clone shares the same dictionary instance and target object. Undo and Redo
            // replace _propertyValuePairs with a new dictionary instead of changing it, so later
            // swaps on either command leave the other's dictionary as it was.
            return new ChangeActiveObjectProperties()
            {
                _propertyValuePairs = this._propertyValuePairs,
                ActiveObject = this.ActiveObject
            };
        }

        /// <summary>
        /// Lists the stored dictionary. After Execute or Redo this shows the old values, and after
        /// Undo it shows the values that Redo would write again.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("Изменение свойств активного объекта.");
            foreach (KeyValuePair<string, object> pair in _propertyValuePairs)
            {
                // Null values print as "Key = null", so ToString is never called on null.
                if (pair.Value == null)
                {
                    builder.AppendLine(String.Format("{0} = null", pair.Key));
                }
                else
                {
                    builder.AppendLine(String.Format("{0} = {1}", pair.Key, pair.Value.ToString()));
                }
            }

            return builder.ToString();
        }

    }
}
