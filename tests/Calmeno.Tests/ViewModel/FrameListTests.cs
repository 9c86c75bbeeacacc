/*
 * Checks that FrameList's silent methods change the contents without raising CollectionChanged.
 * GenerateCollectionChanged then raises a single Reset, and after it the owning VideoFile's
 * selection follows its current frame. Sort must order frames by start frame with exactly one
 * Reset. UInt32Range.Length is end minus start.
 */
using System.Collections.Specialized;
using System.Linq;
using Calmeno.Editor.ViewModel;
using Xunit;

namespace Calmeno.Tests.ViewModel
{
    public class FrameListTests
    {
        [Fact]
        public void SilentChangesReachTheVideoOnlyWithGenerateCollectionChanged()
        {
            var video = new VideoFile();
            // The current frame of 20 is what later makes f20 the selected frame.
            video.CurrentVideoFrame = 20;
            var actions = new System.Collections.Generic.List<NotifyCollectionChangedAction>();
            video.Frames.CollectionChanged += (s, e) => actions.Add(e.Action);
            var f10 = new Frame { StartVideoFrame = 10 };
            var f20 = new Frame { StartVideoFrame = 20 };

            video.Frames.AddSilent(f10);
            video.Frames.AddSilent(f20);
            video.Frames.AddSilent(new Frame { StartVideoFrame = 40 });
            // Frame 40 is added and then removed silently, so after the Reset only f10 and f20 are
            // left.
            video.Frames.RemoveAtSilent(2);
            Assert.Empty(actions);
            Assert.Null(video.Frames.SelectedItem);

            video.Frames.GenerateCollectionChanged();
            Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, actions.ToArray());
            Assert.Same(f20, video.Frames.SelectedItem);

            // No event is raised here, so the selection still points at f20 even though it has
            // been removed.
            video.Frames.RemoveSilent(f20);
            Assert.Same(f20, video.Frames.SelectedItem);
            Assert.Equal(new[] { f10 }, video.Frames.ToArray());
        }

        [Fact]
        public void SortOrdersByStartFrameWithOneReset()
        {
            var frames = new FrameList();
            foreach (ulong start in new ulong[] { 30, 10, 20 })
                frames.Add(new Frame { StartVideoFrame = start });
            int resets = 0;
            // Any event other than Reset adds 100, so a total of 1 proves that exactly one Reset
            // was raised and nothing else.
            frames.CollectionChanged += (s, e) => resets += e.Action == NotifyCollectionChangedAction.Reset ? 1 : 100;

            frames.Sort();

            Assert.Equal(new ulong[] { 10, 20, 30 }, frames.Select(f => f.StartVideoFrame).ToArray());
            Assert.Equal(1, resets);
        }

        [Fact]
        public void RangeLengthCountsFramesUpToEnd()
        {
            Assert.Equal(0u, new VideoFile().SelectedRange.Length);
            // 12 − 5 = 7, and a new VideoFile's default range has a length of 0.
            Assert.Equal(7u, new UInt32Range(5, 12).Length);
        }
    }
}
