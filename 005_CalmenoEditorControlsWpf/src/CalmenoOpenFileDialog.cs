/*
 * Shows a Windows Forms open-file dialog for a WPF window and passes the chosen path to a callback
 * as a Uri. A filter given to the constructor is used as is; a null filter falls back to a
 * built-in list of video extensions. Focus goes back to the parent window after the dialog closes,
 * whether or not a file was picked.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Calmeno.Api;

namespace Calmeno.Editor.Controls.Wpf
{
    public class CalmenoOpenFileDialog : IOpenFileDialog
    {
        #region Private Fields

        // Родительское окно для вывода диалогового окна
        private Window _winParent;
        // The file types offered; media files when none are given.
        private string _filter;
        #endregion

        #region Constructors

        public CalmenoOpenFileDialog(Window winParent)
        {
            _winParent = winParent;
        }

        /// <summary>
        /// Chains to the single-argument constructor, so the parent window is stored before the
        /// filter.
        /// </summary>
        public CalmenoOpenFileDialog(Window winParent, string filter) : this(winParent)
        {
            _filter = filter;
        }
        #endregion

        #region Public Methods

        void IOpenFileDialog.ShowDialog(Action<Uri> resultHandler)
        {
            var openDialog = new OpenFileDialog
                                 {
                                     Filter = _filter ?? "All media format|*.avi;*.wmv;*.asf;*.mpg;*.mpeg;*.mp4;*.divx;*.flv;*.f4v"+
                                            "|Video Files(*.avi)|*.avi" +
                                            "|Video Files(*.wmv;*.asf)|*.wmv;*.asf"+
                                            "|Video Files(*.mpg;*.mpeg)|*.mpg;*.mpeg"
                                 };
            

            // Any result other than Cancel counts as a choice, so the handler runs only when the
            // user did not cancel.
            if (openDialog.ShowDialog() != DialogResult.Cancel)
            {
                // FileName is an absolute path, which the Uri constructor turns into a file URI.
                resultHandler(new Uri(openDialog.FileName));
                resultHandler = null;
            }

            _winParent.Focus();
        }
        #endregion
    }
}
