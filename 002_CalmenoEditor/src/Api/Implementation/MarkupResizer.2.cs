/*
 * Drives the progress dialog shown while markup is resized. Show opens it modally with a 0–100
 * range, and ShowIndeterminate opens it without blocking and with a running indicator. SetProgress
 * and Close reach the dialog through its dispatcher so worker threads can call them. One of the
 * Show methods must run first, because they create the dialog.
 */
using System;
using Calmeno.Api;
using Calmeno.Editor.Controls.Wpf;

namespace Calmeno.Editor.Api.Implementation
{

  class MarkupResizer : IMarkupResize 
  {
    #region Поля

    private ProcessMarkupResizeDlg dlg;
    private bool _isCanceled;

    #endregion

    #region Методы

    public void Show()
    {
      _isCanceled = false;
      dlg = new ProcessMarkupResizeDlg();
      dlg.ProgressBar.Minimum = 0.0d;
      dlg.ProgressBar.Maximum = 100;
      // ShowDialog blocks the caller until the dialog is closed.
      dlg.ShowDialog();
    }
    public void ShowIndeterminate()
    {
      dlg = new ProcessMarkupResizeDlg();
      dlg.ProgressBar.IsIndeterminate = true;
      dlg.ProgressBar.Minimum = 0.0d;
      dlg.ProgressBar.Maximum = 100;
      dlg.Show();
    }
    public void SetProgress( double persent )
    {
      // Invoke runs the update synchronously on the dialog's own thread.
      dlg.Dispatcher.Invoke( new Action(() => { dlg.ProgressBar.Value = persent; })) ;
    }
    public void Close()
    {
      dlg.Dispatcher.Invoke( new Action( () =>   { dlg.Close(); })) ;
    }

    #endregion

    #region Свойства

    /// <summary>
    /// Show resets this to false. ShowIndeterminate leaves it as it was.
    /// </summary>
    public bool IsCanceled
    {
      get { return _isCanceled; }
      set { _isCanceled = value; }
    }

    #endregion
  }
}
