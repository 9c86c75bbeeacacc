namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    /// <summary>
    /// The handle a Pivot stands for: the eight resize handles of a selection, the manual tracking
    /// handle, the popup's anchor and a tracked point's anchor.
    /// </summary>
    public enum GrabType
    {
        LeftTop,
        Top,
        RightTop,
        Right,
        RightBottom,
        Bottom,
        LeftBottom,
        Left,
        ManualTracking,
        Anchor,
        AnchorPoint
    }

    /// <summary>
    /// The cursor images of the selection tools (Assets/Cursors).
    /// </summary>
    public enum SelectionCursorType
    {
        Inside,
        EW,
        NS,
        NESW,
        NWSE,
        HandFree,
        HandDrag
    }

    /// <summary>
    /// Where two segments meet (PolygonTool).
    /// </summary>
    public enum CrossType
    {
        SameLine,
        Parallel,
        InBounds,
        OnBounds,
        OutBounds
    }

    /// <summary>
    /// A popup, sidebar or picture selection tool places the visual object (Default) or records
    /// its position while the video advances (ManualTracking).
    /// </summary>
    public enum VisualObjectToolMode
    {
        Default,
        ManualTracking
    }

    /// <summary>
    /// What manual tracking writes over the recorded frames: the current frame's cells (Current),
    /// the whole rectangle (Fill), or clears the object's cells (Erase).
    /// </summary>
    public enum ManualTrackingType
    {
        Current,
        Fill,
        Erase
    }
}
