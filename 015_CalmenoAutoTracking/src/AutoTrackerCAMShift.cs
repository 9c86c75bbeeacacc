/*
 * Tracks a user-selected region through video frames with a colour-histogram CAMShift tracker and
 * marks the covered cells of a markup matrix with the active object's id. SetUserInputParameters
 * clears the tracker and stores the new selection. Each Process call then converts the frame to
 * the chosen colour space, builds the target model on the first frame after a reset, moves the
 * selection with Track and paints it into the matrix. IsNeedStop reports when the colour was lost,
 * and Reset forces a fresh model on the next frame.
 */
using System.Windows;
using System.Linq;
using System.Windows.Media.Imaging;
using Calmeno.AutoTracking.ComputerVision;
using Calmeno.Markup;
using static Calmeno.Api.ApiHelper;

namespace Calmeno.AutoTracking
{
    public enum ColorType : byte
    {
        RGB,
        HSV,
        YUV
    }
    public class AutoTrackerCAMShift : AutoTrackerBase
    {
        Rect _selectionRect = new Rect();
        /// <summary>
        /// Bins per channel for the target histogram, passed by ref to CreateTargetModel, so that
        /// call may change them.
        /// </summary>
        byte _numBinCh1 = 2;
        byte _numBinCh2 = 2;
        byte _numBinCh3 = 2;
        ColorType _colorType = ColorType.HSV;

        CAMShift _camShiftTracker;

        Image<UnionColor> _currentImage;
        /// <summary>
        /// Passed by ref to both CreateTargetModel and Track on every frame.
        /// </summary>
        double _roiPadding = 10;

        public override bool CanDoAutomarking
        {
            get
            {
                // After Reset the selection is Rect.Empty, whose Width and Height are negative
                // infinity, so this check fails until a new area is set.
                if (SelectionRect.Width <= 0 ||
                    SelectionRect.Height <= 0 ||
                    SelectionRect.X < 0 ||
                    SelectionRect.Y < 0)
                {
                    MessageBox.Show("Укажите область на видео, по которой нужно определить цвет объекта.");
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// True once a frame was tracked and no pixel of the object's colour was left in the search
        /// window, so the region was lost.
        /// </summary>
        public override bool IsNeedStop
        {
            get { return _camShiftTracker.TargetHistogram != null && _camShiftTracker.Moment.ZerothMoment < float.Epsilon; }
        }

        public Rect SelectionRect
        {
            get { return _selectionRect; }
            set {
                _selectionRect = value;
                OnPropertyChanged("SelectionRect");
            }
        }

        public byte NumBinCh1
        {
            get { return _numBinCh1; }
            set
            {
                _numBinCh1 = value;
                OnPropertyChanged("NumBinCh1");
            }
        }
        public byte NumBinCh2
        {
            get { return _numBinCh2; }
            set
            {
                _numBinCh2 = value;
                OnPropertyChanged("NumBinCh2");
            }
        }
        public byte NumBinCh3
        {
            get { return _numBinCh3; }
            set
            {
                _numBinCh3 = value;
                OnPropertyChanged("NumBinCh3");
            }
        }

        public ColorType ColorType
        {
            get { return _colorType; }
            set { 
                _colorType = value;
                OnPropertyChanged("ColorType");
            }
        }
        public AutoTrackerCAMShift()
        {
            _numBinCh1 = _numBinCh2 = _numBinCh3 = 2;

            _roiPadding = 10;
            _colorType = ColorType.HSV;

            _camShiftTracker = new CAMShift();
        }

        public override void Reset()
        {
            SelectionRect = Rect.Empty;
            _camShiftTracker.Reset();
        }

        public override void Process(WriteableBitmap bitmap, MarkupMatrix matrix, uint activeObjectID)
        {
            int[] srcPixels = BitmapConverter.ConvertWriteableBitmapToInt32Array(bitmap);

            // Every packed pixel is converted in the current colour space, the same one used to
            // build the histogram on the first frame.
            UnionColor[] srcUnionPixels = srcPixels.Select(i => new UnionColor(_colorType, i)).ToArray();

            _currentImage = new Image<UnionColor>(bitmap.PixelWidth, bitmap.PixelHeight, srcUnionPixels);

            //if this is the first frame, we need to initialize it
            if (_camShiftTracker.TargetHistogram == null)
                _camShiftTracker.CreateTargetModel(_currentImage, ref _numBinCh1, ref _numBinCh2, ref _numBinCh3, ref _selectionRect, ref _roiPadding);

            //track object
            _selectionRect = _camShiftTracker.Track(_currentImage, ref _selectionRect, ref _roiPadding);
            // A lost object leaves Track's window where it was: nothing is marked on this frame.
            if (IsNeedStop)
                return;

            // Pixel edges map to cells by integer division. With CellSize 8, Left 20 and Right 45,
            // leftX is 2 and rightX is 5, so columns 2 to 4 are marked. A partly covered cell at
            // the left or top edge is included, and one at the right or bottom edge is not.
            var topY = (int)_selectionRect.Top / matrix.CellSize;
            var leftX = (int)_selectionRect.Left / matrix.CellSize;
            var bottomY = (int)_selectionRect.Bottom / matrix.CellSize;
            var rightX = (int)_selectionRect.Right / matrix.CellSize;

            for (int y = topY; y < bottomY; y++)
			{
                for (int x = leftX; x < rightX; x++)
			    {
                    // Overwrites whatever id the cell held before.
                    matrix[x, y] = activeObjectID;
			    }
			}
        }

        public override void SetUserInputParameters(params object[] parameters)
        {
            // Reset clears the tracker's histogram, so the next Process builds a new model from
            // this selection. The first parameter must be a Rect, or the cast throws.
            Reset();
            SelectionRect = (Rect)parameters[0];
        }

        #region population

        /// <summary>
        /// Begin and End do no work for this tracker.
        /// </summary>
        public override void Begin()
        {
            
        }

        public override void End()
        {
           
        }
        #endregion
    }
}
