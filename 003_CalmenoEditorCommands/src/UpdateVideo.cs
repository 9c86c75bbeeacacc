/*
 * Replaces the file behind the selected video as an undoable step and remaps the frame markup when
 * the new file changes the frame grid. Execute picks a file through the dialog or reuses the
 * current Uri. CreateVideo records the old Uri, frames, width, height and cell size, assigns the
 * new Uri and subscribes to the video's PropertyChanged. Once CellSize, VideoWidth and VideoHeight
 * have all been raised, the handler starts a MarkupResize if any of them differ. The resize's end
 * event then swaps in the new frame list on CurrentDispather. Undo and Redo swap between the saved
 * Uris and frame lists.
 */
using System;
using Calmeno.Editor.ViewModel;
using Calmeno.Api;
using Calmeno.Log;
using System.ComponentModel;
using System.Windows.Threading;

namespace Calmeno.Editor.Commands
{
	public class UpdateVideo : AvsProjectUndoableCommandBase
	{
		private MarkupResize _markupResize;
		private Uri _newFileUri;
		private Uri _prevFileUri;
		private FrameList _lastFrameList;
		private FrameList _newFrameList;
		private bool _cellSizeChanged = false;
		private bool _videoWidthChanged = false;
		private bool _videoHeightChanged = false;
		private UInt32 _lastVideoWidth;
		private UInt32 _lastVideoHeight;
		private Int32 _lastCellSize;
		/// <summary>
		/// When true, Execute lets the user pick the file; when false, it reloads the selected
		/// video's current Uri.
		/// </summary>
		private bool _isShowDialog = true;

        private Dispatcher _currentDispatcher;
        /// <summary>
        /// Must be set for the resized frame list ever to be applied to the video.
        /// </summary>
        public Dispatcher CurrentDispather
	    {
	        get { return _currentDispatcher; }
	        set { _currentDispatcher = value; }
	    }

	    public bool IsShowDialog
		{
			get { return _isShowDialog; }
			set { _isShowDialog = value; }

		}

		protected override void SetLocalization()
		{
			Extender.HistoryText = "UpdateVideo";
		}

		public override void Execute( object parameter )
		{
			if (IsShowDialog)
			{
				// CreateVideo is passed as the dialog's callback and receives the chosen Uri.
				ApiHelper.OpenFileDialog.ShowDialog(CreateVideo);
			}
			else
			{
				CreateVideo(AvsProject.Videos.SelectedItem.Uri);
			}
		}

		public void CreateVideo(Uri fileUri)
		{
			// A file that needs conversion only starts the conversion and returns before any state
			// is saved or base.Execute is reached.
			if (ApiHelper.VideoServiceHelper.IsVideoConversionRequired(fileUri))
			{
				ErrorWindow.ShowStaticMessage("Video conversion required before proceeding.\nPlease, select output file location.", null);
				ApiHelper.VideoServiceHelper.ExecuteConvertVideoToFlv(fileUri);
				return;
			}

			VideoFile currentVideo = AvsProject.Videos.SelectedItem;
			if (currentVideo != null)
			{
				_lastFrameList = currentVideo.Frames;
				// Starts empty and is handed to MarkupResize only if the grid changes.
				_newFrameList = new FrameList();
				_newFileUri = fileUri;
				_prevFileUri = currentVideo.Uri;

				_lastVideoWidth = currentVideo.VideoWidth;
				_lastVideoHeight = currentVideo.VideoHeight;
				_lastCellSize = currentVideo.CellSize;

				currentVideo.Uri = _newFileUri;
				// The handler stays attached until all three grid properties have been reported.
				currentVideo.PropertyChanged += SelectedItem_PropertyChanged;

				base.Execute(null);
			}
		}

		private void SelectedItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Flags accumulate across separate events in any order; for example, VideoWidth, then
			// CellSize, then VideoHeight triggers the check on the third event.
			if (e.PropertyName == "CellSize") _cellSizeChanged = true;
			if (e.PropertyName == "VideoWidth") _videoWidthChanged = true;
			if (e.PropertyName == "VideoHeight") _videoHeightChanged = true;

			if (_cellSizeChanged && _videoWidthChanged && _videoHeightChanged)
			{
				VideoFile currentVideo = AvsProject.Videos.SelectedItem;
				// Without existing frames there is no markup to remap.
				if (currentVideo.Frames.Count > 0)
				{
					// Compares against the values saved before the Uri changed. For example,
					// 640x480 with cell 16 replaced by 1280x720 with cell 16 differs in width and
					// height, so a resize starts. Identical values start nothing, and Frames stays
					// the old list.
					if (currentVideo.VideoWidth != _lastVideoWidth || currentVideo.VideoHeight != _lastVideoHeight || currentVideo.CellSize != _lastCellSize)
					{
						_markupResize = new MarkupResize(_newFrameList, _lastVideoWidth, _lastVideoHeight, _lastCellSize, currentVideo.VideoWidth, currentVideo.VideoHeight, currentVideo.CellSize);
						_markupResize.EndProgressEvent += _markupResize_EndProgressEvent;
						_markupResize.Start();
					}
				}
				_cellSizeChanged = false;
				_videoWidthChanged = false;
				_videoHeightChanged = false;
				currentVideo.PropertyChanged -= SelectedItem_PropertyChanged;
			}
		}

		private void _markupResize_EndProgressEvent( object sender, EventArgs e )
		{
            // With no dispatcher, the new frame list is never assigned to the video.
            if (CurrentDispather == null)
                return;

            // The assignment is queued on CurrentDispather rather than run inline.
            CurrentDispather.BeginInvoke((Action) (() =>
                {
                    VideoFile currentVideo = AvsProject.Videos.SelectedItem;
                    if (currentVideo != null)
                    {
                        currentVideo.Frames = _newFrameList;
                    }
                }));
			
			_markupResize.EndProgressEvent -= _markupResize_EndProgressEvent;
		}

		public override void Undo()
		{
			VideoFile currentVideo = AvsProject.Videos.SelectedItem;
			if (currentVideo != null)
			{
				// Restores the frame list and Uri that CreateVideo saved.
				currentVideo.Frames = _lastFrameList;
				currentVideo.Uri = _prevFileUri;
			}
		}

		public override void Redo()
		{
			VideoFile currentVideo = AvsProject.Videos.SelectedItem;
			if (currentVideo != null)
			{
				// No resize ran when the grid stayed the same: the markup stays in the old list.
				if (_newFrameList.Count > 0) currentVideo.Frames = _newFrameList;
				currentVideo.Uri = _newFileUri;
			}
		}

		public override AvsProjectUndoableCommandBase Clone()
		{
			// Only the two Uris and the two frame lists are copied; the saved width, height, cell
			// size, dialog flag and dispatcher keep their defaults in the copy.
			return new UpdateVideo
			                  	{
			                  		_newFileUri = _newFileUri,
			                  		_prevFileUri = _prevFileUri,
			                  		_lastFrameList = _lastFrameList,
			                  		_newFrameList = _newFrameList
			                  	};
		}


	}
}
