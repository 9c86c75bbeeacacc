/*
 * Holds one object of each marking tool, created together in the constructor and reached through
 * the static Instance that is built on first read. The popup, sidebar and picture selection tools
 * each exist twice, once in their default mode and once in ManualTracking mode. PenTool and
 * EraserTool share one PenTool object, and whichever getter was read last decides its IsEraser
 * flag.
 */
using Calmeno.Editor.Controls.MarkingControl.Tools;


namespace Calmeno.Editor.Controls.MarkingControl
{
    public class EditorTools
    {
        private PenTool _penTool;

        private static EditorTools _instance = null;

        public RectangleTool RectTool { get; set; }
        /// <summary>
        /// Both getters return the same object and set IsEraser as a side effect, so a reference
        /// got from PenTool becomes an eraser once EraserTool is read. Either setter replaces the
        /// shared object for both.
        /// </summary>
        public PenTool PenTool { get { _penTool.IsEraser = false; return _penTool; } set { _penTool = value; } }
        public PenTool EraserTool { get { _penTool.IsEraser = true; return _penTool; } set { _penTool = value; } }
        public EllipseTool EllipseTool { get; set; }
        public PolygonTool PolyTool { get; set; }
        public FillTool FillTool { get; set; }
        public MarkupSelectionTool SelectionTool { get; set; }
        public PopupSelectionTool PopupTool { get; set; }
        public SidebarSelectionTool SidebarTool { get; set; }
        public PictureSelectionTool PictureTool { get; set; }
        /// <summary>
        /// The popup, sidebar and picture tools in ManualTracking mode, for the manual tracking
        /// buttons of a Static popup, sidebar or picture.
        /// </summary>
        public PopupSelectionTool PopupManualTool { get; set; }
        public SidebarSelectionTool SidebarManualTool { get; set; }
        public PictureSelectionTool PictureManualTool { get; set; }
        public ManualMarkingTool ManualMarkTool { get; set; }
        public MarkerTool MarkerTool { get; set; }
        public CAMShiftTrackingTool CAMShiftTool { get; set; }

        /// <summary>
        /// Only forwards to ManualMarkTool, so it throws if ManualMarkTool has been set to null.
        /// </summary>
        public ManualTrackingType ManualMarkType
        {
            get
            {
                return this.ManualMarkTool.ManualTrackingType;
            }
            set
            {
                this.ManualMarkTool.ManualTrackingType = value;
            }
        }

        public static EditorTools Instance
        {
            get
            {
                // Built on the first read and reused after that. The public constructor still lets
                // other, separate sets of tools be made.
                if (_instance == null)
                {
                    _instance = new EditorTools();
                }
                return _instance;
            }
        }

        public EditorTools()
        {
            this.RectTool = new RectangleTool();
            this._penTool = new PenTool();
            this.EllipseTool = new EllipseTool();
            this.PolyTool = new PolygonTool();
            this.FillTool = new FillTool();
            this.SelectionTool = new MarkupSelectionTool();
            this.PopupTool = new PopupSelectionTool();
            this.SidebarTool = new SidebarSelectionTool();
            this.PictureTool = new PictureSelectionTool();
            this.PopupManualTool = new PopupSelectionTool { VisualObjectToolMode = VisualObjectToolMode.ManualTracking };
            this.SidebarManualTool = new SidebarSelectionTool { VisualObjectToolMode = VisualObjectToolMode.ManualTracking };
            this.PictureManualTool = new PictureSelectionTool { VisualObjectToolMode = VisualObjectToolMode.ManualTracking };
            this.ManualMarkTool = new ManualMarkingTool();
            this.MarkerTool = new MarkerTool();
            this.CAMShiftTool = new CAMShiftTrackingTool();
        }
    }
}
