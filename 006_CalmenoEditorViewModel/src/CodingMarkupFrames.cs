using System.Linq;
using Calmeno.Markup;

namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Сжатие разметки для записи в файл: Coding joins consecutive frames with equal markup into
    /// one Frame covering all of them, DeCoding gives each video frame its own Frame again.
    /// </summary>
    public static class CodingMarkupFrames
    {
        /// <summary>
        /// Returns new frames, in order of StartVideoFrame; the given list is left as it is.
        /// </summary>
        public static FrameList Coding(FrameList frames)
        {
            var result = new FrameList();
            Frame last = null;
            foreach (Frame frame in frames.OrderBy(f => f.StartVideoFrame))
            {
                if (last != null && last.StartVideoFrame + last.CountVideoFrames == frame.StartVideoFrame
                    && CompareFrames(last, frame))
                {
                    last.CountVideoFrames += frame.CountVideoFrames;
                    continue;
                }
                last = new Frame(frame);
                result.Add(last);
            }
            return result;
        }

        /// <summary>
        /// Returns one Frame per video frame, each with its own copy of the markup.
        /// </summary>
        public static FrameList DeCoding(FrameList frames)
        {
            var result = new FrameList();
            foreach (Frame frame in frames)
            {
                for (uint i = 0; i < frame.CountVideoFrames; i++)
                {
                    result.Add(new Frame(frame) { StartVideoFrame = frame.StartVideoFrame + i, CountVideoFrames = 1 });
                }
            }
            return result;
        }

        /// <summary>
        /// Frames are equal when they hold the same markers and the same map of every object, at
        /// the same place.
        /// </summary>
        public static bool CompareFrames(Frame first, Frame second)
        {
            ObjectMapList lhs = first.ObjectMapList;
            ObjectMapList rhs = second.ObjectMapList;
            if (lhs.Count != rhs.Count || lhs.Markers.Count != rhs.Markers.Count)
                return false;

            for (int i = 0; i < lhs.Markers.Count; i++)
            {
                if (lhs.Markers[i].X != rhs.Markers[i].X || lhs.Markers[i].Y != rhs.Markers[i].Y
                    || lhs.Markers[i].IdActiveObject != rhs.Markers[i].IdActiveObject)
                    return false;
            }

            foreach (uint id in lhs.Keys)
            {
                ObjectMap map;
                PointT<int> shift;
                if (!rhs.TryGetValue(id, out map)
                    || ObjectMap.ObjectMapCompare(lhs[id], map, out shift) != ObjectMapCompareStatus.Equal)
                    return false;
            }
            return true;
        }
    }
}
