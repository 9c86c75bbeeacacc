/*
 * Runs one CopyMarking per active object, so a single copy or cut can cover several objects, each
 * with its own frame range, as one undo step. Execute rebuilds the internal command list every
 * time, clears the clipboard once, then executes each command in order. Undo, Redo and Clone pass
 * straight through to that list.
 */
using System;
using System.Collections.Generic;
using Calmeno.Editor.ViewModel;
using System.Linq;

namespace Calmeno.Editor.Commands
{
    /// <summary>
    /// Desktop level command to modify app model
    /// </summary>
    public class CopyMultipleMarking : AvsProjectUndoableCommandBase
    {
        private bool _isCut;

        /// <summary>
        /// True if do cut, otherwise just copy
        /// </summary>
        public bool IsCut
        {
            get
            {
                return _isCut;
            }
            set
            {
                _isCut = value;
                // Commands built by an earlier Execute pick up the new value too; Execute copies
                // _isCut into each command it creates.
                foreach (var internalCommand in _internalCommands)
                {
                    internalCommand.IsCut = value;
                }
            }
        }

        private IEnumerable<MarkupBlockVm> _selectedBlocks;

        /// <summary>
        /// Update marker with multiple selected objects
        /// </summary>
        public IEnumerable<MarkupBlockVm> SelectedBlocks
        {
            get
            {
                return _selectedBlocks;
            }
            set
            {
                _selectedBlocks = value;
            }
        }

        private UInt32Range _selectedRange;

        /// <summary>
        /// Frames within the selected range will be impacted
        /// </summary>
        public UInt32Range SelectedRange
        {
            get
            {
                return _selectedRange;
            }
            set
            {
                _selectedRange = value;
            }
        }

        // Internal commands do the real magic
        private readonly List<CopyMarking> _internalCommands = new List<CopyMarking>();

        public CopyMultipleMarking()
        {
        }

        private CopyMultipleMarking(List<CopyMarking> internalCommands)
        {
            // Each internal command is cloned, so the copy holds its own CopyMarking objects
            // rather than sharing this instance's.
            _internalCommands.AddRange(internalCommands.Select(c => (CopyMarking) c.Clone()));
        }
        /// <summary>
        /// Undo editing
        /// </summary>
        public override void Undo()
        {
            foreach (var copyMarking in _internalCommands)
            {
                copyMarking.Undo();
            }
        }

        /// <summary>
        /// Redo editing
        /// </summary>
        public override void Redo()
        {
            foreach (var copyMarking in _internalCommands)
            {
                copyMarking.Redo();
            }
        }

        /// <summary>
        /// Clone command to support history
        /// </summary>
        /// <returns>Cloned instance</returns>
        public override AvsProjectUndoableCommandBase Clone()
        {
            return new CopyMultipleMarking(_internalCommands);
        }

        /// <summary>
        /// Execute command on app model
        /// </summary>
        /// <param name="parameter">Application specific argument</param>
        public override void Execute(object parameter)
        {
            // Commands and their arguments are gathered first, so that all of them exist before
            // the clipboard is cleared and before any of them runs.
            var callData=new List<Tuple<CopyMarking, ActiveObject>>();
            _internalCommands.Clear();
            if (parameter == null)
            {
                // A null parameter makes one command that works on whole frames across all project
                // objects.
                var cm = new CopyMarking()
                {
                    IsCut = _isCut,
                    SelectedRange = SelectedRange
                };
                _internalCommands.Add(cm);
                callData.Add(new Tuple<CopyMarking, ActiveObject>(cm,null));
            }
            else
            {
                var activeObject = parameter as ActiveObject;
            
                // A parameter that is not an ActiveObject returns here with the internal list
                // already emptied, so nothing is copied and Undo or Redo have nothing to replay.
                if (activeObject == null) return;
                var activeObjects = ActiveObjectExtractor.Extract(activeObject).ToArray();
                for (int i = 0; i < activeObjects.Length; i++)
                {
                    var ao = activeObjects[i];
                    // Object i takes the range of block i. If SelectedBlocks is null or has fewer
                    // entries, it falls back to SelectedRange: with three objects and two blocks,
                    // the third object uses SelectedRange.
                    var selectedRange = !(SelectedBlocks == null || SelectedBlocks.Skip(i).FirstOrDefault() == null)
                        ? SelectedBlocks.Skip(i).FirstOrDefault().SelectedRange
                        : SelectedRange;
                    var cm = new CopyMarking()
                    {
                        IsCut = _isCut,
                        SelectedRange = selectedRange
                    };
                    _internalCommands.Add(cm);
                    callData.Add(new Tuple<CopyMarking, ActiveObject>(cm, ao));
                }
            }

            // Cleared once here rather than per command, so the pushes from all internal commands
            // follow a single clear.
            ClipboardExt.Clear();
            foreach (var data in callData)
            {
                data.Item1.Execute(data.Item2);
            }
        }
    }
}
