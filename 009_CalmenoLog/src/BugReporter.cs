/*
 * Errors are appended to a text file in the user's Personal folder, one block per call, and a
 * static lock makes concurrent callers in this process write whole blocks one after another. The
 * debug-log path is defined alongside but no method here writes to it.
 */
using System;
using System.IO;
using System.Windows;

namespace Calmeno.Log
{
    public static class BugReporter
    {
        static object lockObj = new object();
        static string filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\CalmenoEditorErrors.txt";
        static string filePathDebug = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\CalmenoEditorDebugLog.txt";

        /// <summary>
        /// Extension method, so callers can write ex.Log(). A null exception writes nothing.
        /// </summary>
        public static void Log(this Exception ex)
        {
            if (ex == null) return;
            lock (lockObj)
            {
                using (var file = File.AppendText(filePath))
                {
                    file.WriteLine(" ");   
                    file.WriteLine("{0} {1}", DateTime.Now.ToString(), ex.Message);
                    file.WriteLine(" ");
                    file.WriteLine(" ");
                    file.WriteLine(ex.StackTrace);
                    file.WriteLine("=================================================================================");
                }
            }

        }

    }
}
