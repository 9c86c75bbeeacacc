/*
 * Pastes markup onto one or many targets as a single undoable command. It creates one PasteMarkup
 * child per target object, and all children share one Position. Position is pushed to every child
 * whenever it is set and again before each Execute. Undo and Redo run over the children in list
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Calmeno.Editor.ViewModel.ScenarioCommands;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Commands
{
	public class PasteMultipleMarkup : AvsProjectUndoableCommandBase
	{
		public PasteMultipleMarkup() { }

		private PasteMultipleMarkup(IEnumerable<PasteMarkup> internalCommands)
		{
			// Children are cloned and given this instance's Position, which is still 0 here; Clone
			// then sets the real Position through the property, which updates every child.
			_internalCommands = internalCommands.Select(c=>c.Clone()).Cast<PasteMarkup>().ToList();

			UpdateChildrenProperties();
		}

		private void UpdateChildProperty(Action<PasteMarkup> action)
		{
			foreach (var cmd in _internalCommands)
			{
				action(cmd);
			}
		}

		private void UpdateChildrenProperties()
		{
			UpdateChildProperty(cmd => cmd.Position = Position);
		}

		public ulong Position
		{
			get { return _position; }
			set
			{
				_position = value;
				UpdateChildProperty(cmd => cmd.Position = _position);
			}
		}
		
		#region Overrided methods

		public override void Undo()
		{
			foreach( var command in _internalCommands)
			{
				command.Undo();
			}
		}
		
		public override void Redo()
		{
			foreach( var command in _internalCommands)
			{
				command.Redo();
			}
		}
		
		public override AvsProjectUndoableCommandBase Clone()
		{
			return new PasteMultipleMarkup(_internalCommands) { Position = Position };
		}

		public override void Execute( object parameter )
		{
            ActiveObject activeObject = parameter as ActiveObject;
			List<Tuple<ActiveObject, PasteMarkup>> commandPairs = new List<Tuple<ActiveObject, PasteMarkup>>();
			// Children from an earlier Execute are dropped, and the list is rebuilt for the
			// current parameter.
			_internalCommands.Clear();

			// A null parameter still yields exactly one child, and that child gets a null target.
			if (parameter == null)
			{
				var currentCmd = new PasteMarkup();
				_internalCommands.Add(currentCmd);
				commandPairs.Add(new Tuple<ActiveObject, PasteMarkup>(null, currentCmd));
			}
			else
			{
				// Extract expands the given object into the objects that each receive their own
				// child.
				var objects = new[] { activeObject }.Extract().ToArray();
				foreach (var p in objects)
				{
					var currentCmd = new PasteMarkup();
					_internalCommands.Add(currentCmd);
					commandPairs.Add(new Tuple<ActiveObject, PasteMarkup>(p, currentCmd));
				}
			}
			UpdateChildrenProperties();
			int i = 0;
			foreach (var p in commandPairs) {
                // Each child receives its target and its zero-based place in this run; for
                // example, three extracted objects give indices 0, 1 and 2.
                p.Item2.Execute(new Tuple<ActiveObject, int>(p.Item1, i++));
			}


		}

		#endregion

		#region Fields
		
		private List<PasteMarkup> _internalCommands = new List<PasteMarkup>();
		private ulong _position;

		#endregion
		
	}
}
