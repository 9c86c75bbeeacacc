/*
 * Two-value enum where DirectShow is 0, so it is the default, and MediaElement is 1.
 */
namespace Calmeno.Editor.Controls.Wpf.VideoControl
{
    public enum MediaElementType
    {
        DirectShow,
        MediaElement,
    }
}
