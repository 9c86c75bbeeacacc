/*
 * A UserControl base for shape tools that can be dragged on a Canvas. The constructor builds a
 * DockPanel holding MainGrid above a fixed button; a derived class then puts a Shape in
 * ShapeElement and calls InitTool to wire the mouse handlers. Mouse down records where the shape
 * was grabbed and captures the mouse, mouse move repositions the control within its parent Canvas
 * while keeping the shape inside it, and mouse up ends the drag. DoEnable and DoDisable show or
 * hide the shape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Calmeno.Editor.Controls.Wpf.NewTools;
using Calmeno.Editor.Controls.Wpf.Tools;

namespace Calmeno.Editor.Controls.Wpf.NewTools
{
    public class BaseTool: UserControl, BaseToolFace
    {
        /// <summary>
        /// A plain stored flag; setting it does not call DoEnable or DoDisable.
        /// </summary>
        public virtual bool Enable { get; set; }
        public Grid MainGrid { get; set; }
        public DockPanel ElementPanel { get; set; }

        public virtual void DoEnable()
        {
             if (ShapeElement != null)
                 ShapeElement.Visibility = Visibility.Visible;
        }

        public virtual void DoDisable()
        {
           // Hidden keeps the shape's layout space, unlike Collapsed.
           if (ShapeElement != null)
               ShapeElement.Visibility = Visibility.Hidden;   
        }

        /// <summary>
        /// True from mouse down until mouse up; MouseMove does nothing while it is false.
        /// </summary>
        private bool _isdown;
        /// <summary>
        /// Grab offset inside the shape at mouse down, used to keep the same point of the shape
        /// under the cursor.
        /// </summary>
        private Point _pos;
        public Shape ShapeElement { get; set; } 

         public BaseTool()
        {
             ElementPanel = new DockPanel();

            var button = new Button();
            button.Width = 200;
            button.Height = 25;
            button.Margin = new Thickness(5);
            button.Content = "Show 'object' SideBar on Click  Edit";
            button.VerticalAlignment = VerticalAlignment.Bottom;


             ElementPanel = new DockPanel();
             MainGrid  = new Grid();
             // MainGrid docks at the top and the button docks below it.
             DockPanel.SetDock(MainGrid, Dock.Top);
             ElementPanel.Children.Add(MainGrid);

             DockPanel.SetDock(button, Dock.Top);
             ElementPanel.Children.Add(button);

             // The panel becomes the control's single content, so derived tools add their shapes
             // to MainGrid.
             this.AddChild(ElementPanel);
         }

         void ShapeElement_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isdown)
            {

                // The control must sit directly in a Canvas; positions and limits are measured
                // against it.
                var parent = this.Parent as Canvas;
                var mousePos = e.GetPosition(parent);
                bool clampedX = false;
                bool clampedY= false;
                // The shape's left edge would be at pointer minus grab offset. For example, with a
                // grab offset of 30 and the pointer at 20 that gives -10, so the control is pinned
                // at 0.
                if (mousePos.X - _pos.X < 0)
                {
                    mousePos.X = 0;
                    clampedX = true;
                }
                if (mousePos.Y - _pos.Y < 0)
                {
                    mousePos.Y = 0;
                    clampedY = true;
                }

                // For example, with a canvas 500 wide, a shape 200 wide, a grab offset of 30 and
                // the pointer at 480, the right edge would reach 650, so Left becomes 300 and the
                // shape spans 300 to 500.
                if (mousePos.X - _pos.X + ShapeElement.Width > parent.ActualWidth)
                {
                    mousePos.X = parent.ActualWidth - ShapeElement.Width;
                    clampedX = true;
                }
                if (mousePos.Y - _pos.Y + ShapeElement.Height > parent.ActualHeight)
                {
                    mousePos.Y = parent.ActualHeight - ShapeElement.Height;
                    clampedY = true;
                }

                Canvas.SetLeft(this, mousePos.X);
                Canvas.SetTop(this, mousePos.Y);

                var translateTrans = new Point(_pos.X, _pos.Y);

                if (clampedX) translateTrans.X = 0;
                if (clampedY) translateTrans.Y = 0;

                // Shifting back by the grab offset keeps the grabbed point under the cursor; on a
                // clamped axis the offset is dropped, because the clamped value is already the
                // shape's edge position.
                RenderTransform = new TranslateTransform(-(translateTrans.X), -(translateTrans.Y));
            }
        }

        void ShapeElement_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _isdown = false;
            // Releasing capture lets other elements receive mouse input again.
            ShapeElement.ReleaseMouseCapture();
        }

        private void ShapeElement_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _isdown = true;
            _pos = e.GetPosition(ShapeElement);
            // Capture keeps MouseMove and MouseUp arriving even when the pointer leaves the shape
            // during a fast drag.
            ShapeElement.CaptureMouse();
        }

        /// <summary>
        /// Does nothing without a shape; each call adds another set of handlers, so it should run
        /// once after ShapeElement is set.
        /// </summary>
        public virtual void InitTool()
        {
            if (ShapeElement == null)
                return;

            ShapeElement.MouseDown += new MouseButtonEventHandler(ShapeElement_MouseDown);
            ShapeElement.MouseUp += new MouseButtonEventHandler(ShapeElement_MouseUp);
            ShapeElement.MouseMove += new MouseEventHandler(ShapeElement_MouseMove);
        }

    }
}
