/*
 * Shows a modal progress dialog for markup resizing and lets other code update it, show messages
 * over it or close it while it is open. Show and ShowIndeterminate each build a new dialog, then
 * either lay it over the main window or center it, and block in ShowDialog. Show also drives the
 * main window's taskbar progress. Because the dialog is modal, SetProgress, ShowMessage and Close
 * run their work on the dialog's dispatcher, so they can be called from a worker thread once a
 * dialog exists.
 */
using System;
using System.Windows;
using Calmeno.Api;
using Calmeno.Editor.Controls.Wpf;
using Calmeno.Log;

namespace Calmeno.Editor.Api.Implementation
{
    class MarkupResizer : IMarkupResize
    {
        /// <summary>
        /// Replaced on each Show or ShowIndeterminate call and null until the first one.
        /// </summary>
        ProcessMarkupResizeDlg dlg = null;

        private bool _isCanceled = false;

        public MarkupResizer()
        {

        }

        public void Show(string msg, bool showCancel, bool noSetOwner)
        {
            // Only Show resets the cancel flag; ShowIndeterminate leaves it as it was.
            _isCanceled = false;
            dlg = new ProcessMarkupResizeDlg(msg, showCancel);
            Window owner = null;
            // When noSetOwner is true, the main window becomes the owner and the dialog is laid
            // over it at the same size; otherwise the dialog is centered on screen and HideRect is
            // called.
            if (noSetOwner)
                owner = Application.Current.MainWindow;
            if (owner != null)
            {
                dlg.Owner = owner;
                dlg.Width = owner.ActualWidth;
                dlg.Height = owner.ActualHeight;
                // In WPF, Left and Top of a maximized window give its restored position, so the
                // dialog is placed at the screen origin instead.
                if (owner.WindowState == WindowState.Maximized)
                {
                    dlg.Left = 0;
                    dlg.Top = 0;
                }
                else
                {
                    dlg.Left = owner.Left;
                    dlg.Top = owner.Top;
                }
            }
            else
            {
                dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dlg.HideRect();
            }
            
            dlg.ProgressBar.Minimum = 0;
            dlg.ProgressBar.Maximum = 100;
           
            Application.Current.MainWindow.TaskbarItemInfo.ProgressValue = 0;
            Application.Current.MainWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
            
            // Blocks until the dialog closes, after which the taskbar progress is cleared.
            dlg.ShowDialog();
            Application.Current.MainWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
        }


        public void ShowIndeterminate(string msg, bool showCancel, bool noSetOwner)
        {
            dlg = new ProcessMarkupResizeDlg(msg, showCancel);
            Window owner = null;
            if (noSetOwner)
                owner = Application.Current.MainWindow;
            if (owner != null)
            {
                dlg.Owner = owner;
                dlg.Width = owner.ActualWidth;
                dlg.Height = owner.ActualHeight;
                if (owner.WindowState == WindowState.Maximized)
                {
                    dlg.Left = 0;
                    dlg.Top = 0;
                }
                else
                {
                    dlg.Left = owner.Left;
                    dlg.Top = owner.Top;
                }
            }
            else
            {
                dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dlg.HideRect();
            }

            dlg.ProgressBar.IsIndeterminate = true;
            dlg.ProgressBar.Minimum = 0;
            dlg.ProgressBar.Maximum = 100;

          

            dlg.ShowDialog();
        }

        public void SetProgress(double percent)
        {
            try
            {
                dlg.Dispatcher.Invoke((Action)(() => {
                    dlg.ProgressBar.Value = percent;
                    // Taskbar progress runs from 0 to 1, so 45 percent becomes 0.45.
                    Application.Current.MainWindow.TaskbarItemInfo.ProgressValue = percent * 0.01; }));
            }
            catch (Exception e)
            {
                // A failure, including a call made before any dialog exists, is logged instead of
                // thrown.
                BugReporter.Log(e);
            }
        }

        public System.Windows.MessageBoxResult ShowMessage(string msg)
        {
            // Returned if showing the message fails.
            MessageBoxResult msgRes = MessageBoxResult.No;
            try
            {
                dlg.Dispatcher.Invoke((Action)(() => { msgRes = ErrorWindow.ShowStaticInfoExt(msg, dlg); }));
            }
            catch (Exception e)
            {
                BugReporter.Log(e);
            }

            return msgRes;
        }

        public void Close()
        {
            if (dlg == null || dlg.Dispatcher == null) return;
            // Visibility is checked on the dialog's own thread, so a dialog that is already closed
            // is not closed again.
            dlg.Dispatcher.Invoke((Action)(() => { if (dlg.IsVisible) dlg.Close(); }));
        }

        public bool IsCanceled
        {
            get { return _isCanceled; }
            set { _isCanceled = value; }
        }
    }
}
