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
        /// The input option that starts reading a file a second or more before the time, none in
        /// its first two seconds: ffmpeg's seek in an FLV without an index fails or jumps near the
        /// file's start. The time still to drop, counted from where reading starts, comes back in
        /// rest.
        /// </summary>
        public static string SeekBefore(double seconds, out double rest)
        {
            var seek = Math.Max(0, Math.Floor(seconds) - 1);
            rest = seconds - seek;
            return seek > 0 ? "-ss " + Seconds(seek) + " " : "";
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
