/*
 * Draws one scenario command as a small marker image on the active object board and lets the user
 * select it or delete it. Two translate transforms place the thumb. One holds the board position
 * and the other shifts the thumb left by half its width, so the marker is centered on that
 * position. When the thumb is loaded, it picks a normal and a selected image from the command's
 * type and starts listening to the command. A change to the execute or target frame then makes the
 * board's scenario board redraw. A left click selects the command in the project's start scenario
 * and stores this thumb in the scenario board's _movedThumb.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Calmeno.Editor.ViewModel;
using System.Windows.Media.Imaging;
using Calmeno.Editor.ViewModel.ScenarioCommands;
using Calmeno.Editor.Commands;
using System.ComponentModel;
using Calmeno.Editor.ViewModel.Service;
using Calmeno.Api;

namespace Calmeno.Editor.Controls.ActiveObjectBoard
{
   public class ScenarioThumb : Grid
   {
      /// <summary>
      /// MarginTop is applied as a negative top margin, so the bottom-aligned image can reach 5
      /// units above its slot; ThumbHeight fixes the image height at 20.
      /// </summary>
      public const int MarginTop = 5;
      public const int ThumbHeight = 20;

      private Image _image;
      /// <summary>
      /// _offset holds the board position read and written by Position, and _offsetHalfSize is kept
      /// at minus half the actual width; for a 20-wide thumb at Position 100, the left edge is
      /// drawn at 90.
      /// </summary>
      private TranslateTransform _offset;
      private TranslateTransform _offsetHalfSize;
      /// <summary>
      /// Not assigned in this class, but both the property-change handler and the mouse-down
      /// handler read it, so it must be set before either can run.
      /// </summary>
      internal ActiveObjectBoard _board;

      /// <summary>
      /// Both images stay null until Loaded picks them, so a selection change before loading shows
      /// no image.
      /// </summary>
      private BitmapImage _standardImage;
      private BitmapImage _selectedImage;

      private bool _isSelected;
      /// <summary>
      /// Read only in Loaded, and only for PlayFile commands, so it must be set before the thumb is
      /// loaded to take effect.
      /// </summary>
      internal bool _isSecondLink = false;

      public ScenarioCommand ScenarioCommand { get; set; }

      /// <summary>
      /// Because this is a render transform offset, changing Position moves the thumb without a new
      /// layout pass; the value is the center point, not the left edge.
      /// </summary>
      public double Position
      {
         get
         {
            return _offset.X;
         }
         set
         {
            _offset.X = value;
         }
      }

      private uint _frameNumber;
      public uint FrameNumber { get => _frameNumber; set => _frameNumber = value; }

      /// <summary>
      /// The setter re-applies the image and raises IsSelectedChanged on every assignment, even
      /// when the value does not change.
      /// </summary>
      public bool IsSelected
      {
         set
         {
            _isSelected = value;
            OnSelectedChanged();
         }

         get
         {
            return _isSelected;
         }
      }

      public event EventHandler IsSelectedChanged;

      public ScenarioThumb()
      {
         // Left alignment makes the translate offsets count from the parent's left edge, so
         // Position is a distance from that edge.
         HorizontalAlignment = HorizontalAlignment.Left;

         _image = new Image();
         _image.Stretch = Stretch.Uniform;
         _image.Height = ThumbHeight;
         _image.Margin = new Thickness(0, -MarginTop, 0, 0);
         _image.VerticalAlignment = VerticalAlignment.Bottom;

         Children.Add(_image);

         _offset = new TranslateTransform();
         _offsetHalfSize = new TranslateTransform();
         TransformGroup group = new TransformGroup();
         group.Children.Add(_offset);
         group.Children.Add(_offsetHalfSize);
         RenderTransform = group;

         VerticalAlignment = VerticalAlignment.Bottom;

         this.Loaded += ScenarioThumb_Loaded;
         this.SizeChanged += ScenarioThumb_SizeChanged;
         this.MouseLeftButtonDown += ScenarioThumb_MouseLeftButtonDown;
         Cursor = Cursors.SizeWE;

         ContextMenu menu = new ContextMenu();

         MenuItem item = new MenuItem();
         item.Header = "Delete command";
         Image imageItem = new Image();
         imageItem.Source = new BitmapImage(new Uri(@"pack://application:,,,/Calmeno.Editor.Controls;component/ActiveObjectBoard/Assets/delete.png"));
         imageItem.Width = 16;
         imageItem.Height = 16;
         item.Icon = imageItem;
         item.Click += miDelete_Click;
         menu.Items.Add(item);
         this.ContextMenu = menu;
         menu.Background = Brushes.White;
         menu.Opacity = 1;

      }

      /// <summary>
      /// Does nothing when no command is attached; otherwise hands the command to the static delete
      /// command on ActiveObjectBoard.
      /// </summary>
      private void miDelete_Click(object sender, RoutedEventArgs e)
      {
         if (ScenarioCommand != null)
         {
            ActiveObjectBoard._deleteStartScenarioCommand.Execute(ScenarioCommand);
         }
      }

      /// <summary>
      /// ScenarioCommand is dereferenced without a null check, so it must be assigned before the
      /// thumb enters the visual tree.
      /// </summary>
      void ScenarioThumb_Loaded(object sender, RoutedEventArgs e)
      {
         // Types other than PlayFile, Pause and PlayCycle leave both images null, so the thumb shows
         // no image. For PlayFile, _isSecondLink picks the stop images over the start images.
         switch (ScenarioCommand.Type)
         {
            case ScenarioCommandType.PlayFile:
               if (_isSecondLink)
               {
                  _standardImage = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/ActiveObjectBoard/LinkStop.png", "Calmeno.Editor.Controls"));
                  _selectedImage = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/ActiveObjectBoard/LinkStopSelected.png", "Calmeno.Editor.Controls"));
               }
               else
               {
                  _standardImage = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/ActiveObjectBoard/LinkStart.png", "Calmeno.Editor.Controls"));
                  _selectedImage = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/ActiveObjectBoard/LinkStartSelected.png", "Calmeno.Editor.Controls"));
               }
               break;
            case ScenarioCommandType.Pause:
               _standardImage = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/ActiveObjectBoard/Pause.png", "Calmeno.Editor.Controls"));
               _selectedImage = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/ActiveObjectBoard/PauseSelected.png", "Calmeno.Editor.Controls"));
               break;
            case ScenarioCommandType.PlayCycle:
               _standardImage = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/ActiveObjectBoard/CycleStart.png", "Calmeno.Editor.Controls"));
               _selectedImage = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/ActiveObjectBoard/CycleStartSelected.png", "Calmeno.Editor.Controls"));
               break;
         }

         // Re-applied here because a selection set before loading ran OnSelectedChanged while both
         // images were still null.
         if (IsSelected)
         {
            _image.Source = _selectedImage;
         }
         else
         {
            _image.Source = _standardImage;
         }


         ScenarioCommand.PropertyChanged += ScenarioCommand_PropertyChanged;
      }

      /// <summary>
      /// Only changes to ExecuteFrame and ToFrame trigger a full board update; all other property
      /// changes are ignored.
      /// </summary>
      public void ScenarioCommand_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "ExecuteFrame" || e.PropertyName == "ToFrame")
         {
            _board.ScenarioBoard.UpdateBoard();
         }
      }

      void ScenarioThumb_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         // Recomputed on every size change so the thumb stays centered on Position; a width of 24
         // gives an offset of -12.
         _offsetHalfSize.X = -this.ActualWidth / 2;
      }

      void ScenarioThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         // Selection goes through the start scenario's Commands.SelectedItem, not through
         // IsSelected directly.
         AvsProject.CurrentProject.StartScenario.Commands.SelectedItem = ScenarioCommand;
         _board.ScenarioBoard._movedThumb = this;
      }

      private void OnSelectedChanged()
      {
         if (_isSelected)
         {
            _image.Source = _selectedImage;
         }
         else
         {
            _image.Source = _standardImage;
         }

         // Raised after the image swap, so handlers already see the new image.
         if (IsSelectedChanged != null)
            IsSelectedChanged(this, EventArgs.Empty);
      }
   }
}
