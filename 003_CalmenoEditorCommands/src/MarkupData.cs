/*
 * Holds a set of active objects and frames. Clone makes a copy with new lists that still shares
 * the same active objects.
 */
using System.Collections.Generic;
using Calmeno.Editor.ViewModel;
using Calmeno.Log;

namespace Calmeno.Editor.Commands
{
    public class MarkupData
    {
        public List<ActiveObject> ActiveObjects { get; set; }
        public FrameList Frames { get; set; }

        public MarkupData Clone()
        {
            MarkupData data = new MarkupData();
            data.ActiveObjects = new List<ActiveObject>();
            data.Frames = new FrameList();
            data.ActiveObjects.InsertRange(0, this.ActiveObjects);
            
            // Each frame is rebuilt with only its start, its length and a new ObjectMapList made
            // from the source one. Both Frames and ActiveObjects must be set before cloning.
            for (int i = 0; i < Frames.Count; ++i)
            {
                data.Frames.Add(new Frame { CountVideoFrames = Frames[i].CountVideoFrames, StartVideoFrame = Frames[i].StartVideoFrame, ObjectMapList = new Calmeno.Markup.ObjectMapList(Frames[i].ObjectMapList)});
            }
            
            return data;
        }
    }
}
