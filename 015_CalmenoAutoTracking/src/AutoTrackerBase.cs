/*
 * Declares the abstract contract for an auto-tracker, built on ModelBase: Begin, End and Reset
 * calls, a Process step that takes a bitmap, a markup matrix and an active object ID, user
 * parameters, and two status flags.
 */
namespace Calmeno.AutoTracking
{
    using System.Windows.Media.Imaging;
    using Calmeno.Api;
    using Calmeno.AutoTracking.ComputerVision;
    using Calmeno.Editor.ViewModel;
    using Calmeno.Markup;

    public abstract class AutoTrackerBase : ModelBase
    {
        public abstract bool CanDoAutomarking { get; }
        public abstract bool IsNeedStop { get; }
        public abstract void Reset();
        public abstract void Process(WriteableBitmap bitmap, MarkupMatrix matrix, uint activeObjectID);
        public abstract void SetUserInputParameters(params object[] parameters);
        public abstract void Begin();
        public abstract void End();
    }
}
