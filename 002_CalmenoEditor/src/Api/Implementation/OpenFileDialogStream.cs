/*
 * Lets the user pick one image file in a Windows open dialog and returns a read-only stream to it.
 * The chosen path is remembered so FileName can be read after ShowDialog returns.
 */
using Calmeno.Api;
using System.IO;
using System.Windows.Forms;

namespace Calmeno.Editor.Api.Implementation
{
    public class OpenFileDialogStream : IOpenFileDialogStream
    {
        private string _fileName;

        public FileStream ShowDialog()
        {
            var dlg = new OpenFileDialog
                          {
                              Filter = "Image files |*.jpg;*.png;*.gif",
                              Multiselect = false
                          };
            var result = dlg.ShowDialog();

            if (result == DialogResult.OK)
            {
                _fileName = dlg.FileName;
                return new FileStream(dlg.FileName, FileMode.Open, FileAccess.Read);
            }

            // If the dialog is cancelled or closed, null is returned and FileName keeps whatever
            // path an earlier successful call stored.
            return null;
        }

        public string FileName
        {
            get { return _fileName; }
        }
    }
}
