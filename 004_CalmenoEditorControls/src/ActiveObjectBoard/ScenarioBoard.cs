/*
 * Draws the current project's start-scenario commands as thumbs on a strip under the timeline and
 * turns mouse input on the strip into new commands or frame changes. UpdateBoard rebuilds the
 * strip from scratch after a change to the command list, its selection, a command's ToFrame, the
 * project, or the timeline scale reported by ActiveObjectBoard. A press either picks up the thumb
 * recorded in _movedThumb or asks the current board tool to create a command at the frame under
 * the mouse. A drag moves only the thumb, and the release applies the frame change through one
 * ChangeScenarioCommandFrame.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Calmeno.Editor.Commands;
using Calmeno.Editor.Controls.ActiveObjectBoard.Tools;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.ViewModel.ScenarioCommands;

namespace Calmeno.Editor.Controls.ActiveObjectBoard
{
    /// <summary>
    /// Strip of the start scenario's commands: one ScenarioThumb per command frame (two for a
    /// link: start and stop). A click with a board tool adds a command at the frame under the
    /// mouse; a dragged thumb moves its command's frame.
    /// </summary>
    public class ScenarioBoard : Canvas
    {
        /// <summary>
        /// One shared instance; its ExecuteFrame and ToFrame are set just before each Execute.
        /// </summary>
        private static readonly ChangeScenarioCommandFrame _changeFrameCommand = new ChangeScenarioCommandFrame();

        /// <summary>
        /// Set by ActiveObjectBoard's constructor; until then UpdateBoard draws nothing and the
        /// mouse handlers cannot map positions.
        /// </summary>
        internal ActiveObjectBoard _board;

        /// <summary>
        /// The thumb pressed last; it follows the mouse until the button is released.
        /// </summary>
        internal ScenarioThumb _movedThumb;

        private ItemList<ScenarioCommand> _commands;

        public ScenarioBoard()
        {
            ClipToBounds = true;
            Background = Brushes.Transparent;
            // The strip holds a single row of thumbs.
            Height = ScenarioThumb.ThumbHeight;
            AvsProject.CurrentProjectChanged += AvsProject_CurrentProjectChanged;
            // Run once for the project that is already current; the event only reports later
            // changes.
            AvsProject_CurrentProjectChanged(null, EventArgs.Empty);
            MouseLeftButtonDown += ScenarioBoard_MouseLeftButtonDown;
            MouseMove += ScenarioBoard_MouseMove;
            MouseLeftButtonUp += ScenarioBoard_MouseLeftButtonUp;
        }

        private void AvsProject_CurrentProjectChanged(object sender, EventArgs e)
        {
            if (_commands != null)
            {
                _commands.CollectionChanged -= Commands_Changed;
                _commands.SelectedItemChanged -= Commands_Changed;
            }
            _commands = AvsProject.CurrentProject != null ? AvsProject.CurrentProject.StartScenario.Commands : null;
            if (_commands != null)
            {
                _commands.CollectionChanged += Commands_Changed;
                _commands.SelectedItemChanged += Commands_Changed;
            }
            UpdateBoard();
        }

        private void Commands_Changed(object sender, EventArgs e)
        {
            UpdateBoard();
        }

        public void UpdateBoard()
        {
            // Only AddThumb adds children, so each child is a ScenarioThumb; each is unsubscribed
            // from its command before being dropped, so discarded thumbs stop reacting.
            foreach (ScenarioThumb old in Children)
                old.ScenarioCommand.PropertyChanged -= old.ScenarioCommand_PropertyChanged;
            Children.Clear();
            // _board supplies the ruler that turns frames into positions, so nothing can be placed
            // without it.
            if (_commands == null || _board == null)
                return;

            foreach (ScenarioCommand command in _commands)
            {
                // A command sets ExecuteFrame before ToFrame, and the thumbs built on the first
                // change subscribe only when loaded, so the board follows ToFrame itself.
                command.PropertyChanged -= Command_PropertyChanged;
                // Removing the handler before adding it keeps one subscription per command,
                // however often the board is rebuilt.
                command.PropertyChanged += Command_PropertyChanged;
                AddThumb(command, command.ExecuteFrame, false);
                // A PlayFile command gets a second thumb at its ToFrame, marked as the second link
                // so a drag of it changes ToFrame instead of ExecuteFrame.
                if (command.Type == ScenarioCommandType.PlayFile)
                    AddThumb(command, ((PlayFileCommand)command).ToFrame, true);
            }
        }

        private void Command_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ToFrame")
                UpdateBoard();
        }

        private void AddThumb(ScenarioCommand command, uint frame, bool isSecondLink)
        {
            ScenarioThumb thumb = new ScenarioThumb();
            thumb.ScenarioCommand = command;
            thumb._board = _board;
            thumb._isSecondLink = isSecondLink;
            thumb.FrameNumber = frame;
            // The position uses the ruler's current scale and scroll, so it stays valid only until
            // the next UpdateBoard.
            thumb.Position = _board.Ruler.GetFramePosition(frame);
            thumb.IsSelected = _commands.SelectedItem == command;
            Children.Add(thumb);
        }

        private void ScenarioBoard_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press on a thumb sets _movedThumb (the thumb's own handler runs first). Its
            // selection rebuilt the board, so the new thumb of the same command is dragged.
            if (_movedThumb != null)
            {
                // The new thumb is found by command and by which end it stands for, so the start
                // and stop thumbs of one link are told apart.
                foreach (ScenarioThumb thumb in Children)
                    if (thumb.ScenarioCommand == _movedThumb.ScenarioCommand && thumb._isSecondLink == _movedThumb._isSecondLink)
                        _movedThumb = thumb;
                CaptureMouse();
                return;
            }

            // With no thumb pressed, a current board tool creates a command at the frame under the
            // press; with any other tool or none, the press does nothing.
            ActiveObjectBoardToolBase tool = AvsProject.CurrentProject.CurrentTool as ActiveObjectBoardToolBase;
            if (tool != null)
                tool.CreateScenarioCommand(_board.Ruler.GetFrameNumber(e.GetPosition(this).X));
        }

        private void ScenarioBoard_MouseMove(object sender, MouseEventArgs e)
        {
            if (_movedThumb == null)
                return;

            // Only the thumb moves during a drag; the command keeps its frames until the release.
            _movedThumb.FrameNumber = _board.Ruler.GetFrameNumber(e.GetPosition(this).X);
            _movedThumb.Position = _board.Ruler.GetFramePosition(_movedThumb.FrameNumber);
        }

        private void ScenarioBoard_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_movedThumb == null)
                return;

            ScenarioThumb thumb = _movedThumb;
            // Cleared before anything else, so mouse moves after the release no longer drag the
            // thumb.
            _movedThumb = null;
            ReleaseMouseCapture();

            ScenarioCommand command = thumb.ScenarioCommand;
            PlayCommandBase play = command as PlayCommandBase;
            // Example: dragging the stop thumb of a link at 10–50 to frame 70 gives 10 and 70;
            // dragging its start thumb to 5 gives 5 and 50. A command that is not a play command
            // gets ToFrame 0.
            uint executeFrame = thumb._isSecondLink ? command.ExecuteFrame : thumb.FrameNumber;
            uint toFrame = thumb._isSecondLink ? thumb.FrameNumber : (play != null ? play.ToFrame : 0);
            // When neither frame changed, no command runs, so a click on a thumb without a drag
            // leaves the command untouched.
            if (executeFrame == command.ExecuteFrame && (play == null || toFrame == play.ToFrame))
                return;

            _changeFrameCommand.ExecuteFrame = executeFrame;
            _changeFrameCommand.ToFrame = toFrame;
            _changeFrameCommand.Execute(command);
        }
    }
}
