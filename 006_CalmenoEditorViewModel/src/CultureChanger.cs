using System;
using System.Globalization;
using System.Threading;

namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Язык интерфейса. Setting CurrentCulture switches the UI culture the resources are read in
    /// and tells every subscriber to reload its texts.
    /// </summary>
    public static class CultureChanger
    {
        private static CultureInfo _currentCulture;

        public static event EventHandler CurrentCultureChanged;

        public static CultureInfo CurrentCulture
        {
            get { return _currentCulture ?? Thread.CurrentThread.CurrentUICulture; }
            set
            {
                _currentCulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                EventHandler handler = CurrentCultureChanged;
                if (handler != null)
                    handler(null, EventArgs.Empty);
            }
        }
    }
}
