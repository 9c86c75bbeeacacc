using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Calmeno.Markup;
using static Calmeno.Api.ApiHelper;

namespace Calmeno.AutoTracking.Wpf
{
    public enum AutoTrackerType
    {
        Contour,
        TrackerByPoint
    }

    /// <summary>
    /// How the point tracking tool fills its rectangle. The settings panel names the modes as the
    /// manual tracking panel does: RestoreEncode ("Current") is Auto, Fill is Manual, Erase is
    /// Remove.
    /// </summary>
    public enum FillRectType
    {
        Auto,
        Manual,
        Remove,
        ClearSelected
    }

    /// <summary>
    /// Tracker of the point and contour tools: follows the colour of the user's region from frame
    /// to frame (see TrackerBySAS) and stops automarking when it loses it.
    /// </summary>
    public class AutoTrackerBySAS : AutoTrackerBase
    {
        TrackerBySAS _tracker = new TrackerBySAS();

        public AutoTrackerType TypeSAS
        {
            get { return _tracker.Type; }
            set
            {
                _tracker.Type = value;
                OnPropertyChanged("TypeSAS");
            }
        }

        public bool IsAutomarkig
        {
            get { return _tracker.IsAutomarking; }
        }

        /// <summary>
        /// The tracked rectangle in matrix cells (TrackerByPoint).
        /// </summary>
        public RectT<int> SelectionRect
        {
            get { return _tracker.SelectionRect; }
        }

        public override bool CanDoAutomarking
        {
            get
            {
                if (!_tracker.HasRegion)
                {
                    MessageBox.Show("Укажите область на видео, по которой нужно определить цвет объекта.");
                    return false;
                }
                return true;
            }
        }

        public override bool IsNeedStop
        {
            get { return _tracker.IsLost; }
        }

        public override void Reset()
        {
            _tracker.Reset();
        }

        public override void Process(WriteableBitmap bitmap, MarkupMatrix matrix, uint activeObjectID)
        {
            int[] srcPixels = BitmapConverter.ConvertWriteableBitmapToInt32Array(bitmap);
            var image = new Image<UnionColor>(bitmap.PixelWidth, bitmap.PixelHeight, srcPixels.Select(i => new UnionColor(ColorType.HSV, i)).ToArray());
            _tracker.Process(image, matrix, activeObjectID);
        }

        public override void SetUserInputParameters(params object[] parameters)
        {
            _tracker.SetUserInputParameters(parameters);
        }

        public override void Begin()
        {
            _tracker.Begin();
        }

        public override void End()
        {
            _tracker.End();
        }
    }
}
