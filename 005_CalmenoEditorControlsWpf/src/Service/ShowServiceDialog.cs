using Calmeno.Api;

namespace Calmeno.Editor.Controls.Wpf.Service
{
    /// <summary>
    /// The service editor that ServicesControl registers: a modal ServiceEditWindow showing the
    /// service given as its DataContext.
    /// </summary>
    internal class ShowServiceDialog : IServiceEditor
    {
        private ServiceEditWindow _window;

        public void ShowServiceEditor(object dataContext)
        {
            _window = new ServiceEditWindow { DataContext = dataContext };
            // Blocks until the editor closes (Cancel, or a completed request without error).
            _window.ShowDialog();
            _window = null;
        }

        public void Close()
        {
            if (_window != null)
            {
                _window.Close();
            }
        }

        public void ShowErrorMessage(string errorMessage)
        {
            if (_window != null)
            {
                _window.ShowErrorMessage(errorMessage);
            }
        }
    }
}
