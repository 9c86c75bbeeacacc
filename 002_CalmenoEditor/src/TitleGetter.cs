/*
 * Builds window-title strings by joining the localized program name with this assembly's version,
 * which is read through reflection on each property access.
 */
using System;
using System.ComponentModel;

namespace Calmeno.Editor
{
    public class TitleGetter
    {
        public static string TitleSmall { get { return string.Format("{0} {1}", Controls.Wpf.Resources.LocalizedStrings.Title_Program, Version.CurrentVersionSmall); } }
        public static string Title { get { return string.Format("{0} {1}", Controls.Wpf.Resources.LocalizedStrings.Title_Program, Version.CurrentVersion); } }

        public event PropertyChangedEventHandler PropertyChanged;

        static class Version
        {
            public static string CurrentVersion
            {
                get
                {
                    // GetExecutingAssembly returns the assembly holding this code, so the title
                    // shows this editor assembly's version rather than the caller's.
                    return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
            }

            public static string CurrentVersionSmall
            {
                get
                {
                    return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(2);
                }
            }
        }
    }
}
