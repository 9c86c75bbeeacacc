using System;
using System.Collections.Generic;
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
            HashSet<uint> ids = project != null ? new HashSet<uint>(project.ActiveObjects.Select(activeObject => activeObject.ID)) : null;
            var result = new FrameList();
            foreach (Frame frame in frames.OrderBy(f => f.StartVideoFrame))
            {
                if (durationFrames != 0 && frame.StartVideoFrame >= durationFrames)
                    continue;

                var copy = new Frame(frame);
                if (ids != null)
                {
                    foreach (uint id in copy.ObjectMapList.Keys.ToList())
                    {
                        if (!ids.Contains(id))
                            copy.ObjectMapList.Remove(id);
                    }
                    copy.ObjectMapList.Markers.RemoveAll(marker => !ids.Contains((uint)Math.Abs(marker.IdActiveObject)));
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
