using System;
using System.Linq;
using Calmeno.Markup;

namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Очистка разметки перед записью в файл.
    /// </summary>
    public static class ClearRemovedObjects
    {
        /// <summary>
        /// Returns copies of the frames that lie within the video's durationFrames frames (all of
        /// them while the length is 0, that is unknown), in order of StartVideoFrame, without the
        /// maps and markers of objects that are no longer in the current project. Frames left
        /// without markup are dropped.
        /// </summary>
        public static FrameList ClearFrames(FrameList frames, ulong durationFrames)
        {
            AvsProject project = AvsProject.CurrentProject;
            var result = new FrameList();
            foreach (Frame frame in frames.OrderBy(f => f.StartVideoFrame))
            {
                if (durationFrames != 0 && frame.StartVideoFrame >= durationFrames)
                    continue;

                var copy = new Frame(frame);
                if (project != null)
                {
                    foreach (uint id in copy.ObjectMapList.Keys.ToList())
                    {
                        if (!project.ActiveObjects.Any(activeObject => activeObject.ID == id))
                            copy.ObjectMapList.Remove(id);
                    }
                    copy.ObjectMapList.Markers.RemoveAll(
                        marker => !project.ActiveObjects.Any(activeObject => activeObject.ID == Math.Abs(marker.IdActiveObject)));
                }
                if (durationFrames != 0 && copy.StartVideoFrame + copy.CountVideoFrames > durationFrames)
                    copy.CountVideoFrames = (uint)(durationFrames - copy.StartVideoFrame);

                if (copy.ObjectMapList.Count > 0 || copy.ObjectMapList.Markers.Count > 0)
                    result.Add(copy);
            }
            return result;
        }
    }
}
