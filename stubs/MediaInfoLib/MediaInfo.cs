// Stand-in for MediaInfoLib.MediaInfo (MediaInfoDLL.cs over MediaInfo.dll, not served here): opens
// a media file with ffprobe and fills "Inform" templates such as "Video;%Width%" from what it says,
// written as MediaInfo writes them (frame rate "25.000", duration in whole milliseconds, profile
// "Baseline@L3").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Calmeno.Stubs.FFmpeg;

namespace MediaInfoLib
{
    public class MediaInfo
    {
        private Probe _probe;
        private string _inform = "";

        /// <summary>
        /// 1 when the file could be read, else 0.
        /// </summary>
        public int Open(string fileName)
        {
            _probe = Probe.Open(fileName);
            return _probe == null ? 0 : 1;
        }

        public void Close()
        {
            _probe = null;
        }

        /// <summary>
        /// Option "Inform" sets the template Inform fills: "General;…", "Video;…" or "Audio;…".
        /// </summary>
        public string Option(string option, string value)
        {
            if (option == "Inform")
                _inform = value;
            return "";
        }

        /// <summary>
        /// The template filled once for each stream of its kind, the answers joined.
        /// </summary>
        public string Inform()
        {
            if (_probe == null) return "";

            var kind = _inform.Split(';')[0];
            var template = _inform.Substring(kind.Length).TrimStart(';');
            var sections = kind == "General"
                               ? new List<Dictionary<string, string>> {_probe.Format}
                               : _probe.Streams.Where(s => Probe.Text(s, "codec_type") == kind.ToLowerInvariant()).ToList();

            var text = new StringBuilder();
            foreach (var section in sections)
                text.Append(Regex.Replace(template, "%(\\w+)%", m => Field(section, m.Groups[1].Value)));
            return text.ToString();
        }

        private string Field(Dictionary<string, string> section, string name)
        {
            switch (name)
            {
                case "Width":
                case "Height":
                    return Probe.Text(section, name.ToLowerInvariant());
                case "FrameRate":
                    return Probe.FrameRate(section).ToString("0.000", CultureInfo.InvariantCulture);
                case "Duration":
                    return Math.Round(_probe.Duration(section) * 1000).ToString(CultureInfo.InvariantCulture);
                case "Format_Profile":
                    var level = Probe.Number(section, "level");
                    return Probe.Text(section, "codec_name") == "h264" && level > 0
                               ? Probe.Text(section, "profile") + "@L" + (level / 10).ToString(CultureInfo.InvariantCulture)
                               : Probe.Text(section, "profile");
                default:
                    return "";
            }
        }
    }
}
