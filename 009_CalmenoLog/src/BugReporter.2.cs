/*
 * Appends exception reports to a text file in the user's personal folder, with one shared lock so
 * that concurrent calls in this process write whole entries one after another.
 */
using System;
using System.IO;

namespace Calmeno.Log
{
    public static class BugReporter
    {
        static object lockObj = new object();
        static string filePath = Environment.GetFolderPath (Environment.SpecialFolder.Personal) + "\\Errors.txt";
        
        public static void Log (this Exception ex)
        {
            // A null exception writes nothing.
            if (ex == null)
                return;

            lock (lockObj) {
                // AppendText creates the file if it is missing, and disposing closes it after
                // every entry.
                using (StreamWriter log = File.AppendText (filePath)) {
                    log.WriteLine (" ");
                    log.WriteLine ("{0} {1}", DateTime.Now.ToString (), ex.Message);
                    log.WriteLine (" ");
                    log.WriteLine (" ");
                    log.WriteLine (ex.StackTrace);
                    // The rule line marks the end of each entry.
                    log.WriteLine ("=================================================================================");
                }
            }
        }
    }
}
