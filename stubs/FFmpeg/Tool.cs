// Stub support, shared by the stand-ins for Emgu CV, MediaInfoLib and Expression Encoder: starts
// ffmpeg or ffprobe (found on the PATH) with standard output read by the caller.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;

namespace Calmeno.Stubs.FFmpeg
{
    public static class Tool
    {
        public static Process Start(string tool, string arguments, bool readErrors)
        {
            return Process.Start(new ProcessStartInfo(tool, arguments)
                                     {
                                         UseShellExecute = false,
                                         CreateNoWindow = true,
                                         RedirectStandardOutput = true,
                                         RedirectStandardError = readErrors
                                     });
        }

        /// <summary>
        /// Ends the process if it still runs, waits for it and frees it.
        /// </summary>
        public static void Stop(Process process)
        {
            try
            {
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit();
            }
            catch (InvalidOperationException)
            {
                // It exited between the check and the kill.
            }
            catch (Win32Exception)
            {
                // The same, as Mono (and Windows, while the process ends) reports it.
            }
            process.Dispose();
        }

        public static string Quote(string fileName)
        {
            return "\"" + fileName + "\"";
        }

        /// <summary>
        /// Seconds as ffmpeg reads them, with a decimal point whatever the culture.
        /// </summary>
        public static string Seconds(double seconds)
        {
            return seconds.ToString("0.######", CultureInfo.InvariantCulture);
        }
    }
}
