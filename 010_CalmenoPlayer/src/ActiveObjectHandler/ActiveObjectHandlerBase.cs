using System.Windows;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Player.ActiveObjectHandler
{
    /// <summary>
    /// Reacts to the active object under the mouse; the player calls Process on every mouse move
    /// over the video and with no object when the mouse leaves it.
    /// </summary>
    public abstract class ActiveObjectHandlerBase
    {
        protected InteractivePlayer _player;

        protected ActiveObjectHandlerBase(InteractivePlayer player)
        {
            _player = player;
        }

        internal void Process(ActiveObject activeObject, Point? currentMousePosition)
        {
            if (activeObject == null)
                NoActiveObjectUnderAction();
            else
                ActiveObjectUnderMouseAction(activeObject, currentMousePosition);
        }

        protected virtual void ActiveObjectUnderMouseAction(ActiveObject activeObject, Point? currentMousePosition)
        {
        }

        protected virtual void NoActiveObjectUnderAction()
        {
        }
    }
}
