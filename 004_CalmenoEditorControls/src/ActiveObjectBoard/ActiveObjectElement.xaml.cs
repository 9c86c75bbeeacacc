/*
 * Code-behind for one entry on the active object board, with its DataContext being one
 * ActiveObject: its buttons delete or block that object, copy, cut, delete or paste its markings,
 * and copy the current frame's marking onto the selected frames. Each handler reads the current
 * project's selected video, takes its SelectedRange or CurrentVideoFrame, stores that on one of
 * five static command objects and then calls Execute with the ActiveObject. The block state is
 * kept on the ActiveObject's IsNotBlocked flag, and ChangeBlockStatusElement keeps the buttons,
 * name box and icons in step with it.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Calmeno.Api;
using Calmeno.Editor.Commands;
using Calmeno.Editor.ViewModel;
using System.Linq;
using Calmeno.Log;
using Calmeno.Editor.Controls.Resources;

namespace Calmeno.Editor.Controls.ActiveObjectBoard
{
    public partial class ActiveObjectElement
    {
        /// <summary>
        /// These commands are static, so every board entry shares the same command objects, and a
        /// property such as SelectedRange or Position keeps the value from the previous click until
        /// a handler sets it again just before Execute.
        /// </summary>
        private static readonly DeleteActiveObject _deleteCommand = new DeleteActiveObject();
	    private static readonly CopyMarking _copyMarking = new CopyMarking();
        private static readonly DeleteMarking _deleteMarking = new DeleteMarking();
		private static readonly PasteMarkup _pasteMarking = new PasteMarkup();
        private static readonly CopyCurrentFrameToEverySelectedFrames _copyCurrentFrame = new CopyCurrentFrameToEverySelectedFrames();

        public ActiveObjectElement()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(ActiveObjectElement_Loaded);
        }

        private void ActiveObjectElement_Loaded(object sender, RoutedEventArgs e)
        {
            // The icons are looked up by path within the assembly named by the second argument.
            // The 0.4 opacity on the block icon is the unblocked look, the same value
            // ChangeBlockStatusElement restores.
            ImageDeleteObject.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("ActiveObjectBoard/Assets/delete.png", "Calmeno.Editor.Controls"));
            ImageBlockObject.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("ActiveObjectBoard/Assets/block.png", "Calmeno.Editor.Controls"));
            ImageBlockObject.Opacity = 0.4;
            ImageDeleteDisableObject.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("ActiveObjectBoard/Assets/delete_disable.png", "Calmeno.Editor.Controls"));
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            
            // The selection is cleared before the delete runs, so the project's selected item is
            // not left pointing at the object the command removes.
            if (AvsProject.CurrentProject.ActiveObjects.SelectedItem == this.DataContext)
            {
                AvsProject.CurrentProject.ActiveObjects.SelectedItem = null;
            }
             _deleteCommand.Execute(this.DataContext);
        }

        private void CopyMarkup_Click(object sender, RoutedEventArgs e)
        {
            // A zero-length selected range makes the click do nothing, and the same check guards
            // cut and delete below.
            if (AvsProject.CurrentProject.Videos.SelectedItem.SelectedRange.Length == 0)
            {
            }
            else
            {
                // IsCut must be set on every click because the shared command keeps whatever the
                // last copy or cut left in it. The clipboard is cleared first, as the block menu's
                // copy does, so it holds only this copy and Paste, which reads entry 0, gets it.
                _copyMarking.IsCut = false;
                _copyMarking.SelectedRange = AvsProject.CurrentProject.Videos.SelectedItem.SelectedRange;
                ClipboardExt.Clear();
                _copyMarking.Execute(this.DataContext);
            }
        }

        private void CutMarkup_Click(object sender, RoutedEventArgs e)
        {
            if (AvsProject.CurrentProject.Videos.SelectedItem.SelectedRange.Length == 0)
            {
            }
            else
            {
                // The same steps as CopyMarkup_Click, except that IsCut is true.
                _copyMarking.IsCut = true;
                _copyMarking.SelectedRange = AvsProject.CurrentProject.Videos.SelectedItem.SelectedRange;
                ClipboardExt.Clear();
                _copyMarking.Execute(this.DataContext);
            }
        }

        private void DeleteMarkup_Click(object sender, RoutedEventArgs e)
        {
            if (AvsProject.CurrentProject.Videos.SelectedItem.SelectedRange.Length == 0)
            {
            }
            else
            {
                // The delete needs only the range, so unlike copy and cut it does not clear the
                // clipboard.
                _deleteMarking.SelectedRange = AvsProject.CurrentProject.Videos.SelectedItem.SelectedRange;
                _deleteMarking.Execute(this.DataContext);
            }
        }

        private void PasteMarkup_Click(object sender, RoutedEventArgs e)
        {
            VideoFile video = AvsProject.CurrentProject.Videos.SelectedItem;

            _pasteMarking.Position = video.CurrentVideoFrame;

            // The cast to ActiveObject throws InvalidCastException if the DataContext is of
            // another type, and the 0 in the tuple is passed unchanged to the paste command.
            _pasteMarking.Execute(new System.Tuple<ActiveObject, int>((ActiveObject)this.DataContext, 0));
        }

        private void CopyCurrentFrameToEverySelectedFrames_Click(object sender, RoutedEventArgs e)
        {
            VideoFile currentVideo = AvsProject.CurrentProject.Videos.SelectedItem;

            if (currentVideo.SelectedRange.Length == 0)
                return;

            ActiveObject ao = (ActiveObject)DataContext;

            // The source frame is the one starting exactly at the current video frame. For
            // example, with the playhead at 120 and frames starting at 0 and 120, the second is
            // chosen. SingleOrDefault gives null when none matches and throws if two frames start
            // at 120.
            Frame f =
                currentVideo.Frames.SingleOrDefault(fr => fr.StartVideoFrame == currentVideo.CurrentVideoFrame);

            if (f == null)
            {
                ErrorWindow.ShowStaticError(LocalizedStrings.Message_CurrentFrameEmpty, null);
                return;
            }

            // The frame must already hold a marking under this object's ID, otherwise there is
            // nothing to copy and an error is shown instead.
            if (!f.ObjectMapList.ContainsKey(ao.ID))
            {
                ErrorWindow.ShowStaticError(LocalizedStrings.Message_CurrentFrameHasNoMarkings, null);
                return;
            }

            _copyCurrentFrame.SelectedRange = currentVideo.SelectedRange;
            // The position is read again through the project, which is the same video as
            // currentVideo unless the selection changes in between.
            _copyCurrentFrame.Position =
                AvsProject.CurrentProject.Videos.SelectedItem.CurrentVideoFrame;
            _copyCurrentFrame.Execute(ao);
        }

        private void ActiveObjectName_GotFocus(object sender, RoutedEventArgs e)
        {
            ActiveObject ao = (ActiveObject)this.DataContext;
            // Only an object still in the project's list is selected, and it is not assigned again
            // if it is already the selected item.
            if (AvsProject.CurrentProject.ActiveObjects.Contains(ao))
            {
                if (!(AvsProject.CurrentProject.ActiveObjects.SelectedItem == ao))
                    AvsProject.CurrentProject.ActiveObjects.SelectedItem = ao;
            }
        }

        private void ActiveObjectName_KeyUp(object sender, KeyEventArgs e)
        {
            // Pressing Return in the name box selects the object, and unlike GotFocus it assigns
            // even when the object is already selected.
            if (e.Key == Key.Return)
            {
                ActiveObject ao = (ActiveObject)this.DataContext;
                if (AvsProject.CurrentProject.ActiveObjects.Contains(ao))
                {
                    AvsProject.CurrentProject.ActiveObjects.SelectedItem = (ActiveObject)this.DataContext;
                }
            }
        }

        /// <summary>
        /// Flips IsNotBlocked and then sets the UI to match. For example, true becomes false, so
        /// the delete button and name box are disabled, the block icon goes to full opacity and the
        /// delete icon is swapped for its disabled form. A null DataContext returns before anything
        /// changes.
        /// </summary>
        public void ChangeBlockStatusElement()
        {
            ActiveObject ao = (ActiveObject)this.DataContext;
            if (ao == null)
                return;
            ao.IsNotBlocked = !ao.IsNotBlocked;

            if(ao.IsNotBlocked)
            {
                DeleteButton.IsEnabled = true;
                ImageBlockObject.Opacity = 0.4;
                ActiveObjectName.IsEnabled = true;
                ImageDeleteObject.Visibility = Visibility.Visible;
                ImageDeleteDisableObject.Visibility = Visibility.Collapsed;
            }
            else
            {
                DeleteButton.IsEnabled = false;
                ImageBlockObject.Opacity = 1.0;
                ActiveObjectName.IsEnabled = false;
                ImageDeleteObject.Visibility = Visibility.Collapsed;
                ImageDeleteDisableObject.Visibility = Visibility.Visible;
            }

            // The project list's selected-item-changed notification is raised with null arguments
            // so that its listeners react to the new block state.
            AvsProject.CurrentProject.ActiveObjects.OnSelectedItemChanged(AvsProject.CurrentProject.ActiveObjects, null);
        }

        private void BlockButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeBlockStatusElement();
        }
    }
}
