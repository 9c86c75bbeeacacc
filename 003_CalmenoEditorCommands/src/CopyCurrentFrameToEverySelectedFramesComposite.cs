/*
 * Applies the frame-copy command to a group of active objects at once by running one child
 * CopyCurrentFrameToEverySelectedFrames per object. Execute builds the children from the objects
 * ActiveObjectExtractor returns for the given one, pushes the composite's Position and
 * SelectedRange to each, then executes them in list order. Setting either property afterwards
 * forwards the new value to every existing child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeno.Editor.Commands.Resources;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Commands
{
    public class CopyCurrentFrameToEverySelectedFramesComposite : CopyCurrentFrameToEverySelectedFrames
    {
        /// <summary>
        /// Values that Execute pushes into the children; these overrides do not use the base
        /// class's property storage.
        /// </summary>
        private uint _position;
        private UInt32Range _selectedRange;

        public override uint Position
        {
            get { return _position; }
            set
            {
                _position = value;
                UpdateChildrenProperty(cmd => cmd.Position = _position);
            }
        }

        public override UInt32Range SelectedRange
        {
            get { return _selectedRange; }
            set
            {
                _selectedRange = value;
                UpdateChildrenProperty(cmd => cmd.SelectedRange = _selectedRange);
            }
        }

        private void UpdateChildrenProperty(Action<CopyCurrentFrameToEverySelectedFrames> updateAction)
        {
            foreach (var commandTuple in _internalCommands)
            {
                updateAction.Invoke(commandTuple.Item2);
            }
        }

        /// <summary>
        /// Each child is paired with the object it is executed with.
        /// </summary>
        private List<Tuple<ActiveObject, CopyCurrentFrameToEverySelectedFrames>> _internalCommands =
            new List<Tuple<ActiveObject, CopyCurrentFrameToEverySelectedFrames>>();

        public override void Execute(object parameter)
        {
            var ao = (ActiveObject)parameter;
            // A new list rather than Clear, so a clone that shares the previous list keeps its
            // children.
            _internalCommands = new List<Tuple<ActiveObject, CopyCurrentFrameToEverySelectedFrames>>();
            _video = AvsProject.Videos.SelectedItem;

            var activeObjects = ActiveObjectExtractor.Extract(new[] { ao }).ToList();

            foreach (var activeObject in activeObjects)
            {
                var command = new CopyCurrentFrameToEverySelectedFrames();
                _internalCommands.Add(new Tuple<ActiveObject, CopyCurrentFrameToEverySelectedFrames>(activeObject, command));
            }

            // Needed because properties set before Execute only reached the empty child list.
            UpdateChildrenProperty(cmd => cmd.SelectedRange = _selectedRange);
            UpdateChildrenProperty(cmd => cmd.Position = _position);

            foreach (var commandTuple in _internalCommands)
            {
                // Each child runs its own full Execute, including its snapshot of the range.
                commandTuple.Item2.Execute(commandTuple.Item1);
            }
        }

        /// <summary>
        /// Redo goes through the children in order and Undo in reverse order, since a later child's
        /// state can include an earlier child's changes.
        /// </summary>
        public override void Redo()
        {
            foreach (var cmd in _internalCommands)
            {
                cmd.Item2.Redo();
            }
        }

        public override void Undo()
        {
            foreach (var cmd in Enumerable.Reverse(_internalCommands))
            {
                cmd.Item2.Undo();
            }
        }

        public override AvsProjectUndoableCommandBase Clone()
        {
            // The clone shares the children and video with this instance.
            return new CopyCurrentFrameToEverySelectedFramesComposite { _position = _position, _selectedRange = _selectedRange, _video = _video, _internalCommands = _internalCommands };
        }
    }
}
