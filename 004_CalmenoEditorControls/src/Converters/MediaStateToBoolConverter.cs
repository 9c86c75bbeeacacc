/*
 * One-way converter from VideoState to bool built on the typed Convert and ConvertBack pair of
 * ValueConverterBase; only Convert has a working body.
 */
using System;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls.Converters
{
    /// <summary>
    /// True while the video is Stopped or Paused, false while Playing or AutoTracking; Inverse
    /// flips the result.
    /// </summary>
    public class MediaStateToBoolConverter : ValueConverterBase<VideoState, bool>
    {
        public bool Inverse { get; set; }

        #region Overridden

        protected override bool Convert(VideoState value)
        {
            // Any state outside the four listed cases keeps this default of true, so it reads like
            // Stopped before Inverse is applied.
            bool b = true;
            switch (value)
            {
                case VideoState.Stopped:
                    b = true;
                    break;
                case VideoState.Paused:
                    b = true;
                    break;
                case VideoState.Playing:
                    b = false;
                    break;
                case VideoState.AutoTracking:
                    b = false;
                    break;
            }
            if (Inverse)
            {
                return !b;
            }
            return b;
        }

        protected override VideoState ConvertBack(bool value)
        {
            // A binding that pushes a bool back to a state gets this exception.
            throw new NotSupportedException();
        }

        #endregion
    }
}
