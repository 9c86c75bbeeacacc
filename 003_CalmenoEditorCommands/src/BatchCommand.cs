/*
 * Groups several undoable commands into one history step. The constructor stores a clone of each
 * given command, flagged _isNotVisibleToHistory, while the batch itself is not flagged. Execute
 * runs the children in order and then calls base.Execute once for the whole batch. Undo walks the
 * children backwards and Redo walks them forwards.
 */
using System.Collections.Generic;
using System.Linq;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.ViewModel.ScenarioCommands;

namespace Calmeno.Editor.Commands
{
   public class BatchCommand : AvsProjectUndoableCommandBase
   {
       private List<AvsProjectUndoableCommandBase> _commands = null;

       public BatchCommand(params AvsProjectUndoableCommandBase[] commands)
       {
           _commands = new List<AvsProjectUndoableCommandBase>();

           for (int i = 0; i < commands.Length; i++)
           {
               var cur = commands[i].Clone();
               cur._isNotVisibleToHistory = true;
               _commands.Add(cur);
           }
       }

       public override void Execute(object parameter)
       {
           // parameter must be an object[] with one entry per child, in the same order. Entry i
           // goes to child i, so two children with { a, b } run as child0(a), then child1(b).
           var parameters = parameter as object[];

           for (var i = 0; i < _commands.Count; i++)
               _commands[i].Execute(parameters[i]);

           base.Execute(parameter);
       }

       public override void Undo()
       {
           // Reverse order undoes later steps first, so a child that relies on an earlier child's
           // result is undone before that earlier child.
           for (var i = _commands.Count - 1; i >= 0; i--)
               _commands[i].Undo();
       }

       public override void Redo()
       {
           for (var i = 0; i < _commands.Count; i++)
               _commands[i].Redo();
       }

       public override AvsProjectUndoableCommandBase Clone()
       {
           // Hands the stored children to the constructor, which clones each one again and flags
           // it hidden.
           return new BatchCommand(_commands.ToArray());
       }


       public override string ToString()
       {
           var str = "Batch command:\n";
           for (int i = 0; i < _commands.Count; i++)
               str += " -" + _commands[i].ToString() + "\n";
           return str;
       }
   }
}
