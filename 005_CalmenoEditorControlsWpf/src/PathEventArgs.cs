/*
 * Holds the path that ProjectCommand.Execute passes to Executed handlers; it is null when the
 * parameter is not a string.
 */
using System;

namespace Calmeno.Editor.Controls.Wpf
{
    class PathEventArgs:EventArgs
    {
        public PathEventArgs(string path)
        {
            this.Path = path;
        }
        /// <summary>
        /// file dialog path
        /// </summary>
        public string Path { get; private set; }
    }
}
