/*
 * Keeps a bounded undo/redo history for project edit commands, and defines several such commands
 * over scenarios, frames and markup. ExecutionHistory holds cloned commands on a past stack and a
 * future stack, and mirrors each one's extender in an observable History list. Choosing an item in
 * that list undoes or redoes until the future stack holds exactly the entries from that item to
 * the end. A static _isInternalChanging flag is set whenever the class changes History or its
 * selection itself, so the selection handler and the selection updates in Undo and Redo don't feed
 * back into each other. Most commands capture their target in Execute, call base.Execute, then
 * apply the change, and replay or reverse it later through Redo and Undo.
 */
using System.Collections.Generic;
using System;
using System.Dynamic;
using System.Linq;
using System.Windows.Ink;
using System.Windows.Input;
using Calmeno.Editor.ViewModel;
using Calmeno.Markup;

namespace Calmeno.Editor.Commands
{
	/// <summary>
	/// Static, so one history serves the whole process: Past holds applied commands with the newest
	/// on top, Future holds undone ones with the most recently undone on top, and History lists
	/// extenders oldest first.
	/// </summary>
	public static class ExecutionHistory
	{
		#region Items and ctors.

		/// <summary>
		/// Maximum number of past commands kept; TrimHistory cuts Past and History back to this
		/// count once a push exceeds it. It is also the stacks' initial capacity.
		/// </summary>
		private const int HistoryDepth = 30;

		/// <summary>
		/// True while this class changes History or its selection itself; the selection handler
		/// returns early, and Undo and Redo leave the selection alone, which stops each from
		/// re-entering the other.
		/// </summary>
		private static bool _isInternalChanging;
		private static readonly Stack<AvsProjectUndoableCommandBase> _future;
		private static readonly Stack<AvsProjectUndoableCommandBase> _past;
		/// <summary>
		/// Scratch stack for TrimHistory; passing items through it restores oldest-first order.
		/// </summary>
		private static Stack<AvsProjectUndoableCommandBase> _tempQueue;
		private static ItemList<UndoableCommandExtender> _history;

		public static Stack<AvsProjectUndoableCommandBase> Future
		{
			get { return _future; }
		}

		public static Stack<AvsProjectUndoableCommandBase> Past
		{
			get { return _past; }
		}

		public static ItemList<UndoableCommandExtender> History 
		{ 
			get { return _history; } 
			private set { _history = value; } 
		}


		static ExecutionHistory()
		{
			_future = new Stack<AvsProjectUndoableCommandBase>(HistoryDepth);
			_past = new Stack<AvsProjectUndoableCommandBase>(HistoryDepth);
			_tempQueue = new Stack<AvsProjectUndoableCommandBase>(HistoryDepth);
			History = new ItemList<UndoableCommandExtender>();

			// Every selection change in History, including ones made outside this class, drives
			// undo or redo through this handler.
			History.SelectedItemChanged += History_SelectedItemChanged;
		}

		#endregion Items and ctors.


		/// <summary>
		/// Treats the selected item as the first undone entry, so everything from it to the end of
		/// History should be in Future; with no selection currentIndex stays Count and nothing
		/// should be undone. Example: with 5 items, item 2 selected and Future holding 1,
		/// elementsToChange is 3, so Undo runs twice.
		/// </summary>
		private static void History_SelectedItemChanged(object sender, EventArgs e)
		{
			if (_isInternalChanging) return;

			var selectedItem = History.SelectedItem;
			var currentIndex = History.Count;
			if (History.SelectedItem != null) currentIndex = History.IndexOf(selectedItem);

			// Set before the loops so Undo and Redo don't move the selection that was just chosen.
			_isInternalChanging = true;
			
			int elementsToChange = History.Count - currentIndex;

			// Each Undo moves one command from Past to Future and each Redo moves one back, so the
			// loops step Future's count to the target.
			if (_future.Count < elementsToChange)
			{
				while (_future.Count < elementsToChange) Undo();
			}
			else if (_future.Count > elementsToChange)
			{
				while (_future.Count > elementsToChange) Redo();
			}

			_isInternalChanging = false ;
		}


		public static bool CanRedo
		{
			get
			{
				return _future.Count > 0;
			}
		}

		public static bool CanUndo
		{
			get
			{
				return _past.Count > 0;
			}
		}

		/// <summary>
		/// Reapplies the most recently undone command, clears its canceled mark and moves it to
		/// Past. When called from outside, the selection moves to the entry after it, or to none if
		/// it was last, keeping the rule that the selected item is the first undone one.
		/// </summary>
		public static void Redo()
		{
			if (CanRedo)
			{
				var command = _future.Pop();

				command.Redo();
				command.Extender.IsCanceled = false;
				
				_past.Push(command);

				if (!_isInternalChanging)
				{
					_isInternalChanging = true;
					var currentIndex = History.IndexOf(command.Extender) + 1;
					
					if (currentIndex >= History.Count) History.SelectedItem = null;
					else History.SelectedItem = History[currentIndex];

					_isInternalChanging = false;
				}
			}
		}

		/// <summary>
		/// Reverses the newest applied command, marks its extender canceled and pushes it to
		/// Future; when called from outside, the selection moves to that entry because it is now
		/// the first undone one.
		/// </summary>
		public static void Undo()
		{
			if (CanUndo)
			{
				var command = _past.Pop();
				
				command.Undo();
				command.Extender.IsCanceled = true;
				
				_future.Push(command);

				if (!_isInternalChanging)
				{
					_isInternalChanging = true;
					History.SelectedItem = command.Extender;
					_isInternalChanging = false;
				}
			}
		}


		/// <summary>
		/// Records a new command by pushing a clone of the sender onto Past and adding its extender
		/// to History; senders of any other type are ignored. The clone's extender gets the
		/// sender's history text so the list shows the same label.
		/// </summary>
		public static void BeforeExecutingHandler(object sender, EventArgs e)
		{
			var command = sender as AvsProjectUndoableCommandBase;

			if (command != null)
			{
				var executedCommand = command.Clone();
				executedCommand.Extender.HistoryText = command.Extender.HistoryText;
				
				_past.Push(executedCommand);

				// Set while History is edited so the removals, the addition and clearing the
				// selection don't run the selection handler.
				_isInternalChanging = true;

				// A new command drops every undone command and its history entry, so nothing can
				// be redone after it.
				while (_future.Count > 0)
				{
					var commandToDisposite = _future.Pop();
					History.Remove(commandToDisposite.Extender);
				}

				History.Add(_past.Peek().Extender);
				// No selection means nothing is undone, matching the now empty Future.
				History.SelectedItem = null;

				TrimHistory();

				_isInternalChanging = false;
			}
		}


		/// <summary>
		/// Stack&lt;T&gt; cannot drop its bottom item, so the newest HistoryDepth commands are
		/// popped into _tempQueue, the rest are cleared, and the kept ones are pushed back oldest
		/// first while History is rebuilt in the same order. It is called only after Future was
		/// emptied, so History can be rebuilt from Past alone. Example: with 31 commands the oldest
		/// is lost.
		/// </summary>
		private static void TrimHistory()
		{
			if (_past.Count > HistoryDepth)
			{
				for (int i = 0; i < HistoryDepth; i++)
				{
					_tempQueue.Push(_past.Pop());
				}

				_past.Clear();
				History.Clear();

				for (int i = 0; i < HistoryDepth; i++)
				{
					_past.Push(_tempQueue.Pop());
					History.Add(_past.Peek().Extender);
				}

				_tempQueue.Clear();

				_past.TrimExcess();
			}
		}


		/// <summary>
		/// Empties the whole history without undoing anything; the flag guards against a selection
		/// change raised by History.Clear.
		/// </summary>
		public static void Clear()
		{
			_isInternalChanging = true;

			_past.Clear();
			_past.TrimExcess();
			_future.Clear();
			_future.TrimExcess();
			
			History.Clear();

			_isInternalChanging = false;
		}
	}




	/// <summary>
	/// Deletes markup in SelectedRange of the selected video: whole frames when no object is given,
	/// otherwise only that object's map entry and markers in each frame. The removed data is kept
	/// in _frames for Undo.
	/// </summary>
	public class DeleteMarking : AvsProjectUndoableCommandBase
	{
		private ActiveObject _selectedObject;
		public UInt32Range SelectedRange { get; set; }
		private FrameList _frames;
		private VideoFile _video;


		protected override void SetLocalization()
		{
			Extender.HistoryText = Editor.Commands.Resources.LocalizedStrings.Markup_Delete;
		}

		public override void Execute(object parameter)
		{
			_frames = new FrameList();
			_video = AvsProject.CurrentProject.Videos.SelectedItem;

			// A null parameter means whole frames are deleted; otherwise the parameter is cast to
			// ActiveObject and only that object's data is removed.
			if (parameter != null)
			{
				_selectedObject = (ActiveObject)parameter;
			}
			else
			{
				_selectedObject = null;
			}
			
			base.Execute(parameter);
			
			ExecuteInternal();
		}

		/// <summary>
		/// Sorting lets the loop stop at the first frame starting at or after End; Start is
		/// included and End excluded. i advances only when a frame stays, because RemoveAtSilent
		/// shifts the next frame into position i. Example: range 10 to 20 with frames at 5, 10, 15
		/// and 20 skips 5, removes 10 and 15, and stops at 20.
		/// </summary>
		private void ExecuteInternal()
		{
			_video.Frames.Sort();
			
			for (int i = 0; i < _video.Frames.Count; )
			{
				var frame = _video.Frames[i];

				if (frame.StartVideoFrame < SelectedRange.Start) i++;
				else if (frame.StartVideoFrame >= SelectedRange.End) break;
				else if (_selectedObject == null)
				{
					_frames.Add(_video.Frames[i]);
					_video.Frames.RemoveAtSilent(i);
				}
				else
				{
					// For one object the frame stays in the video; a new Frame with the same start
					// and length collects that object's entry and markers, so Undo can find the
					// frame again by StartVideoFrame.
					Frame newFrame = null;

					if (frame.ObjectMapList.ContainsKey(_selectedObject.ID))
					{
						newFrame = new Frame();
						newFrame.StartVideoFrame = frame.StartVideoFrame;
						newFrame.CountVideoFrames = frame.CountVideoFrames;

						newFrame.ObjectMapList.Add(_selectedObject.ID, frame.ObjectMapList[_selectedObject.ID]);

						frame.ObjectMapList.Remove(_selectedObject.ID);
					}

					//start of new frends marking
					// Markers are matched by the absolute value of IdActiveObject, so both signs
					// of the object's ID are taken.
					var markers = frame.ObjectMapList.Markers.Where(marker => Math.Abs(marker.IdActiveObject) == _selectedObject.ID).ToList();
					if (markers.Count > 0)
					{
						if (newFrame == null)
						{
							newFrame = new Frame();
							newFrame.StartVideoFrame = frame.StartVideoFrame;
							newFrame.CountVideoFrames = frame.CountVideoFrames;
						}

						newFrame.ObjectMapList.Markers.AddRange(markers);
						foreach (var marker in markers)
						{
							frame.ObjectMapList.Markers.Remove(marker);
						}

					}
					//end of new frends marking

					if (newFrame != null) _frames.Add(newFrame);
				
					i++;
				}
			}

			// A single change notification is raised after all frames are processed.
			_video.Frames.GenerateCollectionChanged();
		}

		/// <summary>
		/// Whole frames are added back unless already present; per-object data goes back into the
		/// frame with the same StartVideoFrame, which Single requires to be exactly one. _frames is
		/// then cleared so Redo's ExecuteInternal refills it.
		/// </summary>
		public override void Undo()
		{
			if (_selectedObject == null)
			{
				foreach (var f in _frames)
				{
					if (!_video.Frames.Contains(f)) _video.Frames.AddSilent(f);
				}
			}
			else
			{
				Frame vframe;

				for (int i = 0; i < _frames.Count; i++)
				{
					
					vframe = _video.Frames.Single(f => f.StartVideoFrame == _frames[i].StartVideoFrame);

					if (_frames[i].ObjectMapList.ContainsKey(_selectedObject.ID))
					{
						vframe.ObjectMapList.Add(_selectedObject.ID, _frames[i].ObjectMapList[_selectedObject.ID]);						
					}					
					vframe.ObjectMapList.Markers.AddRange(_frames[i].ObjectMapList.Markers);
				}
			}

			_frames.Clear();

			_video.Frames.GenerateCollectionChanged();
		}

		public override void Redo()
		{
			ExecuteInternal();
		}

		public override AvsProjectUndoableCommandBase Clone()
		{
			// _frames is copied by reference, so the clone and this instance fill and empty the
			// same list.
			return new DeleteMarking
			       	{
			       		_video = _video,
			       		SelectedRange = SelectedRange,
			       		_frames =  _frames,
						_selectedObject = _selectedObject
			       	};
		}
	}




	/// <summary>
	/// Removes a scenario and remembers its index so Undo reinserts it at the same position.
	/// </summary>
	public class DeleteScenario : AvsProjectUndoableCommandBase
	{
		private Scenario _scenario;
		private int _index;

		/// <summary>
		/// When overridden in a derived class, executes the command with the specified parameter.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		public override void Execute(object parameter)
		{
			_scenario = (Scenario)parameter;
			_index = AvsProject.Scenarios.IndexOf(_scenario);

			base.Execute(parameter);
			ExecuteInternal();
		}

		private void ExecuteInternal()
		{
			AvsProject.Scenarios.Remove(_scenario);
		}


		/// <summary>
		/// Undoes this instance.
		/// </summary>
		public override void Undo()
		{
			AvsProject.Scenarios.Insert(_index, _scenario);
		}


		/// <summary>
		/// Redoes this instance.
		/// </summary>
		public override void Redo()
		{
			ExecuteInternal();
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns></returns>
		public override AvsProjectUndoableCommandBase Clone()
		{
			return new DeleteScenario
			       	{
			       		_scenario = _scenario,
			       		_index = _index
			       	};
		}
	}




	/// <summary>
	/// Creates a uniquely named scenario for the selected video; Undo and Redo remove and re-add
	/// the same instance, so its name and identity survive.
	/// </summary>
	public class AddScenario : AvsProjectUndoableCommandBase
	{
		private Scenario _scenario;

		public override void Execute(object parameter)
		{
			_scenario = new Scenario
			                	{
			                		Name = AvsProject.Scenarios.CreateUniqueName("Scenario {0}"),
			                		FirstFile = AvsProject.Videos.SelectedItem
			                	};
			
			base.Execute(parameter);

			AvsProject.Scenarios.Add(_scenario);
		}


		public override void Undo()
		{
			AvsProject.Scenarios.Remove(_scenario);
		}


		public override void Redo()
		{
			AvsProject.Scenarios.Add(_scenario);
		}


		public override AvsProjectUndoableCommandBase Clone()
		{
			return new AddScenario
			       	{
			       		_scenario = _scenario
			       	};
		}
	}




	/// <summary>
	/// Extends the UndoableCommandBase class by adding text which will be shown in history.
	/// </summary>
	public class UndoableCommandExtender : ModelBase
	{
		private string _historyText;
		
		public string HistoryText 
		{ 
			get { return _historyText; }
			set
			{
				_historyText = value;
				OnPropertyChanged("HistoryText");
			}
		}
		
		/// <summary>
		/// Set by ExecutionHistory.Undo and cleared by Redo; raising PropertyChanged lets listeners
		/// show undone entries differently.
		/// </summary>
		private bool _isCanceled;

		public bool IsCanceled 
		{ 
			get { return _isCanceled; }
			set
			{
				_isCanceled = value;
				OnPropertyChanged("IsCanceled");
			}
		}
	}


	public class SelectScenarioStep : CommandBase
	{
	  
	}

	/// <summary>
	/// Processes markup.
	/// If frame with markup exists, new frame with current markup created,
	/// appended to the end of frames list and becomes current, otherwise exists frame
	/// replaced with new one.
	/// </summary>
	public class ProcessMarkup : AvsProjectUndoableCommandBase
	{
		/// <summary>
		/// _undoObjectMapList is the frame's map before Execute, _redoObjectMapList is the map to
		/// apply, and _undoListExt records each ObjectMap that ExecuteExt2 wrote, keyed by frame
		/// number.
		/// </summary>
		private VideoFile _video;
		private Frame _frame;
		private ObjectMapList _undoObjectMapList;
		private ObjectMapList _redoObjectMapList;
		private ObjectMapList _undoListExt;

		protected override void SetLocalization()
		{
			Extender.HistoryText = Editor.Commands.Resources.LocalizedStrings.Markup_Process;
		}

		/// <summary>
		/// Does nothing when the selected active object is blocked, or when parameter isn't an
		/// ObjectMapList.
		/// </summary>
		public override void Execute(object parameter)
		{
			//Отфильтрован жест обработки примитвов, если имеет Blocked.
			var activeObject = AvsProject.CurrentProject.ActiveObjects.SelectedItem;
			if (activeObject != null)
			{
				if (!activeObject.IsNotBlocked)
				{
					return;
				}
			}
			
			_video = null;
			_frame = null;
			_undoListExt = null;
			_redoObjectMapList = parameter as ObjectMapList;
			_video = AvsProject.Videos.SelectedItem;

			if (_redoObjectMapList != null)
			{
				_frame = _video.Frames.SelectedItem;
				if (_frame == null)
				{
					_frame = new Frame();
				}
				else
				{
					if (_frame.ObjectMapList != null)
					{
						// The frame's entries are merged into the incoming map: a missing key is
						// copied only while the incoming map has at least as many entries as the
						// frame's map, and an entry with a different ObjectId is replaced by the
						// frame's. Example: frame keys 1 and 2 with incoming key 3 copy nothing,
						// since 1 is less than 2.
						foreach (var oldItem in _frame.ObjectMapList)
						{
							if (!_redoObjectMapList.ContainsKey(oldItem.Key))
							{
								if (_redoObjectMapList.Count >= _frame.ObjectMapList.Count)
								{
									_redoObjectMapList.Add(oldItem.Key, oldItem.Value);
								}
							}
							else
							{
								if (_redoObjectMapList[oldItem.Key].ObjectId != oldItem.Value.ObjectId)
									_redoObjectMapList[oldItem.Key] = oldItem.Value;
							}
						}
					}
				}

				// The frame is moved to the current video frame with length one, even when it was
				// the selected existing frame.
				_frame.StartVideoFrame = _video.CurrentVideoFrame;
				_frame.CountVideoFrames = 1;
				// Keeps the frame's previous map so Undo can put it back.
				_undoObjectMapList = _frame.ObjectMapList;

				base.Execute(parameter);

				ExecuteInternal();
			}
		}

		public void ExecuteExt2(object parameter, uint st, uint end)
		{
			ExecuteExt2(parameter, st, end, null);
		}

		/// <summary>
		/// Writes the selected object's map from parameter, and any markers, into each frame number
		/// from st up to but not including end, creating one-frame Frames where none start there.
		/// Unlike Execute it needs an unblocked selected object and doesn't call base.Execute.
		/// Example: st 4 and end 7 touch frames 4, 5 and 6.
		/// </summary>
		public void ExecuteExt2(object parameter, uint st, uint end, IList<Marker> markers)
		{
            var activeObject = AvsProject.CurrentProject.ActiveObjects.SelectedItem;
		    if (activeObject == null) return;
            if (!activeObject.IsNotBlocked) return;

            
		    _video = AvsProject.Videos.SelectedItem;
			int ist = (int)st;
			_redoObjectMapList = parameter as ObjectMapList;
			ObjectMap markerMap = null;
			if (_redoObjectMapList != null && _redoObjectMapList.ContainsKey(activeObject.ID))
			{
				markerMap = _redoObjectMapList[activeObject.ID];
			}
			_undoListExt = new ObjectMapList();

			// Reset here; Undo sets them again from _undoListExt when more than one frame was
			// written.
			_redoStartFrm = -1;
			_redoEndFrm = -1;

			for (; ist < end; ist++)
			{
				_frame = _video.Frames.FirstOrDefault(f => f.StartVideoFrame == (uint)ist);
				
				if (_frame == null)
				{
					_frame = new Frame();
					_frame.StartVideoFrame = (uint)ist;
					_frame.CountVideoFrames = 1;
				}
				else
				{
					// Only an explicitly empty marker list merges the frame's existing entries
					// into the incoming map; a null or non-empty list skips the merge.
					if (markers != null && markers.Count() == 0)
					{
						if (_frame.ObjectMapList != null)
						{
							foreach (var oldItem in _frame.ObjectMapList)
							{
								if (!_redoObjectMapList.ContainsKey(oldItem.Key))
									_redoObjectMapList.Add(oldItem.Key, oldItem.Value);
								else
								{
									if (_redoObjectMapList[oldItem.Key].ObjectId != oldItem.Value.ObjectId)
										_redoObjectMapList[oldItem.Key] = oldItem.Value;
								}
							}
						}
					}
				}

				if (_frame.ObjectMapList != null)
				{
					if (markerMap != null)
					{
						if (_frame.ObjectMapList.ContainsKey(markerMap.ObjectId))
						{
							_frame.ObjectMapList[markerMap.ObjectId] = markerMap;
						}
						else
						{
							_frame.ObjectMapList.Add(markerMap.ObjectId, markerMap);
						}

						// The key is the frame number, not the object ID; Undo uses it to find the
						// frame again.
						_undoListExt.Add((uint)ist, markerMap);
					}

					if (markers != null && markers.Count() > 0)
					{
						foreach (var marker in markers)
						{
							if (marker != null)
							{
								// Any marker with the same IdActiveObject is replaced, so the
								// frame keeps one marker per such id from this call.
								_frame.ObjectMapList.Markers.RemoveAll(m => m.IdActiveObject == marker.IdActiveObject);
								_frame.ObjectMapList.Markers.Add(marker);
							}
						}
					}
				}
				
				if (!_video.Frames.Contains(_frame))
				{
					_video.Frames.AddSilent(_frame);
				}
			}
		}

		/// <summary>
		/// Replaces the frame's map with the redo map, adds the frame or writes it back at its
		/// index, then selects the video and moves its current frame to the edited one.
		/// </summary>
		private void ExecuteInternal()
		{
			_frame.ObjectMapList = _redoObjectMapList;

			if (!_video.Frames.Contains(_frame))
			{
				_video.Frames.Add(_frame);
			}
			else
			{
				int frameIndex = _video.Frames.IndexOf(_frame);
				_video.Frames[frameIndex] = _frame;
			}
			AvsProject.CurrentProject.Videos.SelectedItem = _video;
			_video.CurrentVideoFrame = (uint)_frame.StartVideoFrame;      
		}

		private int _redoStartFrm = -1;
		private int _redoEndFrm = -1;
		
		/// <summary>
		/// Range edits are undone by removing the written object entry from each logged frame and
		/// dropping frames left with no entries. Single-frame edits restore the previous map, or
		/// remove the frame when that map had neither entries nor markers.
		/// </summary>
		public override void Undo()
		{
			if (_undoListExt != null && _undoListExt.Count > 0)
			{
				Frame frame = null;
				if (_undoListExt.Count > 1)
				{
					// With entries logged for 4, 5 and 6 in that order, the range is 4 to 7, the
					// exclusive end that ExecuteExt2 expects.
					_redoEndFrm = (int)_undoListExt.Last().Key + 1;
					_redoStartFrm = (int)_undoListExt.First().Key;
				};
				foreach (var objectMap in _undoListExt)
				{
					frame = _video.Frames.FirstOrDefault(f => f.StartVideoFrame == objectMap.Key);
					if (frame == null)
						continue;
					var value = objectMap.Value;
					if (frame.ObjectMapList.ContainsKey(value.ObjectId))
						frame.ObjectMapList.Remove(value.ObjectId);
					if (frame.ObjectMapList.Count == 0)
						_video.Frames.Remove(frame);
				}
				if (frame != null)
					_video.CurrentVideoFrame = (uint)frame.StartVideoFrame;
				
				AvsProject.CurrentProject.Videos.SelectedItem = _video;
			}
			else
			{
				if (_undoObjectMapList != null)
				{
					if (_undoObjectMapList.Count == 0 && _undoObjectMapList.Markers.Count == 0)
					{
						_video.Frames.Remove(_frame);
					}
					else
					{
						_frame.ObjectMapList = _undoObjectMapList;
						_video.Frames.SelectedItem = _frame;
					}
				}

				AvsProject.CurrentProject.Videos.SelectedItem = _video;
				_video.CurrentVideoFrame = (uint)_frame.StartVideoFrame;
			}
		}

		/// <summary>
		/// When overridden in a derived class, re-executes command's Do action.
		/// </summary>
		public override void Redo()
		{
			// A saved range replays ExecuteExt2 with the first logged ObjectMap; otherwise the
			// stored single-frame map is applied again.
			if(_redoStartFrm != -1 && _redoEndFrm != -1)
			{
				var redoMap = new ObjectMapList();
				var appliedMap = _undoListExt.First().Value;
				redoMap.Add(appliedMap.ObjectId, appliedMap);
				ExecuteExt2(redoMap, (uint)_redoStartFrm, (uint)_redoEndFrm);
			}
			else
			{
				ExecuteInternal();
			}
		}

		/// <summary>
		/// Shares the frame, video and map objects with this instance; the redo range fields are
		/// not copied and start at -1.
		/// </summary>
		public override AvsProjectUndoableCommandBase Clone()
		{
			return new ProcessMarkup
					{
						_frame = _frame,
						_redoObjectMapList = _redoObjectMapList,
						_undoObjectMapList = _undoObjectMapList,
						_undoListExt = _undoListExt,                        
						_video = _video
					};
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			// Reports the frame last assigned by Execute or ExecuteExt2.
			return string.Format("Markup frame: {0}", _frame.StartVideoFrame);
		}
	}
}
