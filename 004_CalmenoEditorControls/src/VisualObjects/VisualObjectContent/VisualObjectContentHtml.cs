/*
 * Turns HTML content into WPF bitmaps. The remote variant loads the address in Data into an
 * offscreen WebBrowser, waits for loading to finish, sizes the control, paints it into a GDI
 * bitmap and copies that into a BitmapSource. The internal variant only routes its parameterless
 * call to the sized overload with zero dimensions.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using Calmeno.Editor.Controls.VisualObjects.VisualObject;
using WebBrowserReadyState = System.Windows.Forms.WebBrowserReadyState;

namespace Calmeno.Editor.Controls.VisualObjects.VisualObjectContent
{
    public class VisualObjectContentRemoteHtml : VisualObjectContentBase
    {
        public VisualObjectContentRemoteHtml(VisualObjectBase objectBase, string data)
            : base(objectBase, data)
        {
        }

        /// <summary>
        /// Passing zero for both dimensions makes the sized overload take them from the loaded
        /// page.
        /// </summary>
        public override System.Windows.Media.Imaging.BitmapSource ToBitmap()
        {
            return this.ToBitmap(0, 0);
        }

        public override System.Windows.Media.Imaging.BitmapSource ToBitmap(int width, int height)
        {
            System.Windows.Media.Imaging.BitmapSource bmp = null;
            WebBrowser webBrowser = new WebBrowser {ScrollBarsEnabled = false, ScriptErrorsSuppressed = true};
            webBrowser.Navigate(Data);
            // Navigation only progresses while window messages are processed, so the queue is
            // pumped here until the page reports Complete.
            while (webBrowser.ReadyState != WebBrowserReadyState.Complete)
            {
                System.Windows.Forms.Application.DoEvents();
            }

            webBrowser.Width = width;
            webBrowser.Height = height;

            // A zero dimension falls back to the body's full scroll extent. For example, a
            // 1200-pixel-tall page yields a 1200-pixel-tall bitmap.
            if (width == 0 && webBrowser.Document != null && webBrowser.Document.Body != null)
            	webBrowser.Width = webBrowser.Document.Body.ScrollRectangle.Width;

            if (height == 0 && (webBrowser.Document != null) && webBrowser.Document.Body != null)
            	webBrowser.Height = webBrowser.Document.Body.ScrollRectangle.Height;
            System.Drawing.Bitmap bitmapSave = new System.Drawing.Bitmap(webBrowser.Width, webBrowser.Height);
	        try	{
            	webBrowser.DrawToBitmap(bitmapSave, new System.Drawing.Rectangle(0,0,webBrowser.Width,webBrowser.Height));
            	webBrowser.Dispose();
            	// GetHbitmap allocates a GDI handle that the caller owns. The BitmapSource copies
            	// its pixels, so the handle is deleted right after.
            	IntPtr hBitmap = bitmapSave.GetHbitmap();
            	bmp = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,IntPtr.Zero,System.Windows.Int32Rect.Empty,System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            	DeleteObject(hBitmap);
            } finally {
            	if (bitmapSave != null) bitmapSave.Dispose();
            }
            return bmp;
        }
        
        [System.Runtime.InteropServices.DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);
    }

    public class VisualObjectContentInternalHtml : VisualObjectContentBase
    {
        public VisualObjectContentInternalHtml(VisualObjectBase objectBase, string data)
            : base(objectBase, data)
        {
        }

        /// <summary>
        /// Zero for both dimensions leaves the sizing to the two-argument overload.
        /// </summary>
        public override System.Windows.Media.Imaging.BitmapSource ToBitmap()
        {
            return this.ToBitmap(0, 0);
        }
    }
}
