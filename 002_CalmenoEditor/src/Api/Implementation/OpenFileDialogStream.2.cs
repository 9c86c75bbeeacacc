/*
 * Shows a single-select Windows Forms open dialog filtered to jpg, png and gif files, and returns
 * a read-only stream on the chosen file, or null when the dialog is canceled.
 */
using System.IO;
using System.Windows.Forms;

namespace Calmeno.Editor.Api.Implementation
{
    public class OpenFileDialogStream : Calmeno.Api.IOpenFileDialogStream 
    {
        private string _fileName;

        public FileStream ShowDialog()
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                Filter = "Image files |*.jpg;*.png;*.gif",
                Multiselect = false
            };
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // A canceled dialog leaves FileName at its previous value.
                _fileName = dlg.FileName;
                FileStream fileStream = new FileStream(dlg.FileName,FileMode.Open,FileAccess.Read);
                return fileStream;
            }

            return null;
        }

        public string FileName
        {
            get { return _fileName; }
        }
    }
}
