/*
 * Drawing, marking and playback tools numbered implicitly from None at zero, so inserting a member
 * shifts every later member's number.
 */
using System.Windows;


namespace Calmeno.Editor.ViewModel
{
	public enum MarkupTool
	{
		None,
		Pen,
		Eraser,
		Marker,
		EraserMarker,
		Fill,
		Rect,
		Ellipse,
		PolyLine,
		ManualMarking,
		AutoMarkingByColor,
		AutoMarkingBySAS,
		AutoMarkingByFeaturePointsSAS,
    AutoMarkingByOpenCV,
		AutoMarkingByMeanshift,
		EditRect,

		Cycle,
		PlayFile,
		Pause,
		Sidebar,
		Popup,
		Image
	}
}
