// Stand-in for Expression Encoder 4's Job (Microsoft.Expression.Encoder, not served here): encodes
// each media item with one ffmpeg run, its clips joined in order, its sound mixed with the overlay,
// reporting progress and stopping (leaving no output) when a handler sets Cancel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Calmeno.Stubs.FFmpeg;

namespace Microsoft.Expression.Encoder
{
    public class Job
    {
        /// <summary>
        /// Every clip's sound is made alike so that the clips can be joined.
        /// </summary>
        private const string AudioFormat = "aformat=sample_rates=44100:channel_layouts=stereo";

        public Job()
        {
            MediaItems = new List<MediaItem>();
            CreateSubfolder = true;
        }

        public List<MediaItem> MediaItems { get; private set; }

        public string OutputDirectory { get; set; }

        /// <summary>
        /// Puts the output in a new folder, named after the time, in OutputDirectory.
        /// </summary>
        public bool CreateSubfolder { get; set; }

        public string DefaultMediaOutputFileName { get; set; }

        public event EventHandler<EncodeProgressEventArgs> EncodeProgress;

        public void Encode()
        {
            var directory = CreateSubfolder
                                ? Path.Combine(OutputDirectory, DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss"))
                                : OutputDirectory;
            Directory.CreateDirectory(directory);
            foreach (var item in MediaItems)
            {
                if (!Encode(item, Path.Combine(directory, DefaultMediaOutputFileName)))
                    return;
            }
        }

        /// <summary>
        /// False when cancelled.
        /// </summary>
        private bool Encode(MediaItem item, string outputFileName)
        {
            var clips = item.Sources.SelectMany(s => s.Clips.Select(c => new {s.MediaFile, Clip = c})).ToList();
            var main = item.MainMediaFile.VideoStreams[0];
            var video = item.OutputFormat.VideoProfile;
            var audio = item.OutputFormat.AudioProfile;
            var size = video != null && !video.Size.IsEmpty ? video.Size : main.VideoSize;
            var withAudio = item.AudioOverlayFileName != null || clips.Any(c => c.MediaFile.Audio != null);

            var arguments = new StringBuilder("-nostdin -v error -nostats -progress pipe:1 -y ");
            var graph = new StringBuilder();
            var joined = new StringBuilder();
            double total = 0;
            for (var i = 0; i < clips.Count; i++)
            {
                var length = (clips[i].Clip.EndTime - clips[i].Clip.StartTime).TotalSeconds;
                total += length;
                // The clip's start is cut in the graph, after reading from a second or more before it.
                // Clip times count from the first picture, as Capture counts frames; the sound is cut
                // from that picture's time, so that it is as long as the picture it goes with.
                double rest;
                var videoStart = clips[i].MediaFile.VideoStart;
                arguments.AppendFormat("{0}-t {1} -i {2} ", Tool.SeekBefore(clips[i].Clip.StartTime.TotalSeconds, out rest),
                                       Tool.Seconds(rest + length + videoStart), Tool.Quote(clips[i].MediaFile.FileName));
                graph.AppendFormat("[{0}:v]trim=start={3}:duration={4},setpts=PTS-STARTPTS,scale={1}:{2},setsar=1[v{0}];", i,
                                   size.Width, size.Height, Tool.Seconds(rest), Tool.Seconds(length));
                joined.AppendFormat("[v{0}]", i);
                if (!withAudio) continue;
                // A clip without sound is given silence of its length.
                graph.AppendFormat(clips[i].MediaFile.Audio != null
                                       ? "[{0}:a]atrim=start={3}:duration={2},asetpts=PTS-STARTPTS,{1}[a{0}];"
                                       : "anullsrc=r=44100:cl=stereo,atrim=duration={2},{1}[a{0}];",
                                   i, AudioFormat, Tool.Seconds(length), Tool.Seconds(rest + videoStart));
                joined.AppendFormat("[a{0}]", i);
            }
            graph.AppendFormat("{0}concat=n={1}:v=1:a={2}[v]{3}", joined, clips.Count, withAudio ? 1 : 0, withAudio ? "[a]" : "");

            if (withAudio)
            {
                graph.AppendFormat(";[a]volume={0}[sound]", Number(item.AudioGainLevel));
                if (item.AudioOverlayFileName != null)
                {
                    arguments.AppendFormat("{0}-i {1} ", item.AudioOverlayLoop ? "-stream_loop -1 " : "",
                                           Tool.Quote(item.AudioOverlayFileName));
                    var end = item.AudioOverlayEndTime > TimeSpan.Zero
                                  ? "atrim=end=" + Tool.Seconds(item.AudioOverlayEndTime.TotalSeconds) + ","
                                  : "";
                    graph.AppendFormat(";[{0}:a]{1}asetpts=PTS-STARTPTS,{2},volume={3}[overlay];" +
                                       "[sound][overlay]amix=inputs=2:duration=first:normalize=0[mixed]",
                                       clips.Count, end, AudioFormat, Number(item.AudioOverlayGainLevel));
                }
            }
            arguments.AppendFormat("-filter_complex \"{0}\" -map [v] ", graph);
            if (withAudio)
                arguments.Append(item.AudioOverlayFileName != null ? "-map [mixed] " : "-map [sound] ");

            arguments.AppendFormat("-f asf -c:v wmv2 -r {0} ", Number(main.FrameRate));
            if (video != null && video.Bitrate != null && video.Bitrate.BitrateValue > 0)
                arguments.AppendFormat("-b:v {0}k ", video.Bitrate.BitrateValue);
            if (video != null && video.KeyFrameDistance > TimeSpan.Zero)
                arguments.AppendFormat("-g {0} ", Math.Max(1, (int) (video.KeyFrameDistance.TotalSeconds * main.FrameRate)));
            arguments.Append("-c:a wmav2 -ar 44100 -ac 2 ");
            if (audio != null && audio.Bitrate != null && audio.Bitrate.BitrateValue > 0)
                arguments.AppendFormat("-b:a {0}k ", audio.Bitrate.BitrateValue);
            arguments.Append(Tool.Quote(outputFileName));

            return Run(arguments.ToString(), total, outputFileName);
        }

        private bool Run(string arguments, double totalSeconds, string outputFileName)
        {
            var errors = new StringBuilder();
            using (var process = Tool.Start("ffmpeg", arguments, true))
            {
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) errors.AppendLine(e.Data); };
                process.BeginErrorReadLine();

                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    // ffmpeg names the field in milliseconds but writes microseconds.
                    if (!line.StartsWith("out_time_ms=") || EncodeProgress == null) continue;
                    long microseconds;
                    long.TryParse(line.Substring("out_time_ms=".Length), out microseconds);
                    var args = new EncodeProgressEventArgs
                                   {Progress = Math.Min(100, microseconds / 10000.0 / totalSeconds)};
                    EncodeProgress(this, args);
                    if (!args.Cancel) continue;

                    Tool.Stop(process);
                    File.Delete(outputFileName);
                    return false;
                }
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("ffmpeg failed: " + errors);
            }
            return true;
        }

        private static string Number(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class EncodeProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Percent done, 0 to 100.
        /// </summary>
        public double Progress { get; set; }

        public bool Cancel { get; set; }
    }
}
