// Stub support, shared by the stand-ins for Emgu CV, MediaInfoLib and Expression Encoder: what
// ffprobe says about a media file (its container and its streams).
using System.Collections.Generic;
using System.Globalization;

namespace Calmeno.Stubs.FFmpeg
{
    public class Probe
    {
        public readonly Dictionary<string, string> Format = new Dictionary<string, string>();
        public readonly List<Dictionary<string, string>> Streams = new List<Dictionary<string, string>>();

        /// <summary>
        /// Returns null when ffprobe cannot read the file.
        /// </summary>
        public static Probe Open(string fileName)
        {
            var probe = new Probe();
            var process = Tool.Start("ffprobe",
                                     "-v error -show_entries format=format_name,duration,start_time:stream=codec_type,codec_name,profile,level," +
                                     "width,height,avg_frame_rate,r_frame_rate,duration,bit_rate,start_time " + Tool.Quote(fileName), false);
            Dictionary<string, string> section = null;
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                if (line == "[FORMAT]")
                    section = probe.Format;
                else if (line == "[STREAM]")
                    probe.Streams.Add(section = new Dictionary<string, string>());
                else if (section != null && line.IndexOf('=') > 0)
                    section[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
            }
            process.WaitForExit();
            var failed = process.ExitCode != 0;
            process.Dispose();
            return failed ? null : probe;
        }

        /// <summary>
        /// The first stream of the type ("video", "audio"), or null.
        /// </summary>
        public Dictionary<string, string> First(string codecType)
        {
            return Streams.Find(s => Text(s, "codec_type") == codecType);
        }

        public static string Text(Dictionary<string, string> section, string key)
        {
            string value;
            return section != null && section.TryGetValue(key, out value) && value != "N/A" && value != "unknown" ? value : "";
        }

        /// <summary>
        /// A number ffprobe wrote as "4.000000" or as a fraction "25/1"; 0 where it wrote none.
        /// </summary>
        public static double Number(Dictionary<string, string> section, string key)
        {
            var parts = Text(section, key).Split('/');
            double value, divisor = 1;
            if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value) ||
                parts.Length == 2 && !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out divisor) ||
                divisor == 0)
                return 0;
            return value / divisor;
        }

        /// <summary>
        /// Frames per second of a video stream: the average rate, else the base rate.
        /// </summary>
        public static double FrameRate(Dictionary<string, string> stream)
        {
            var rate = Number(stream, "avg_frame_rate");
            return rate > 0 ? rate : Number(stream, "r_frame_rate");
        }

        /// <summary>
        /// Seconds of a stream; where the container keeps no stream duration, the file's from the
        /// stream's start (an FLV's first picture comes some milliseconds after its sound).
        /// </summary>
        public double Duration(Dictionary<string, string> stream)
        {
            var duration = Number(stream, "duration");
            return duration > 0 ? duration : Number(Format, "duration") - Start(stream);
        }

        /// <summary>
        /// Seconds from the file's start to the stream's.
        /// </summary>
        public double Start(Dictionary<string, string> stream)
        {
            return Number(stream, "start_time") - Number(Format, "start_time");
        }
    }
}
