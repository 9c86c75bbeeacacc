/*
 * Scrolls a ListView one line left or right from a WPF command by reaching into its template for
 * the ScrollViewer, with subclasses choosing the direction in Execute.
 */
using System;
using System.Windows.Controls;

namespace Calmeno.Editor.Controls.Wpf
{
    public abstract class ScrollCommand : System.Windows.Input.ICommand
    {
        #region Отображение ScrollViewer
        private static System.Windows.Controls.ScrollViewer FindScroll(System.Windows.Controls.ListView listView)
        {
            // Expects the template's first visual child to be a Border that wraps the
            // ScrollViewer; any other layout gives null.
            System.Windows.Controls.Border border = System.Windows.Media.VisualTreeHelper.GetChild(listView, 0) as System.Windows.Controls.Border;
            if (border != null)
            {
                return border.Child as System.Windows.Controls.ScrollViewer;
            }
            return null;
        }
        /// <summary>
        /// Throws when no ScrollViewer is found, including when sender is not a ListView.
        /// </summary>
        protected void ScrollRight(object sender)
        {
            ScrollViewer scroll = FindScroll(sender as ListView);
            if (scroll == null)
                throw new Exception("ScrollViewer не найден.");
            scroll.LineRight();
        }
        protected void ScrollLeft(object sender)
        {
            ScrollViewer scroll = FindScroll(sender as ListView);
            if (scroll == null)
                throw new Exception("ScrollViewer не найден.");
            scroll.LineLeft();
        }
        #endregion
        #region ICommand Members

        /// <summary>
        /// Subclasses pass the ListView on to ScrollRight or ScrollLeft.
        /// </summary>
        public abstract void Execute(object parameter);

        /// <summary>
        /// Always enabled unless a subclass overrides this.
        /// </summary>
        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        #endregion
    }
}
