// Stand-in for Emgu CV 2.x's Emgu.CV.Capture (the library is not served here): decodes a video
// file's frames in order by running ffmpeg, which writes them to a pipe as raw BGR24, and seeks by
// restarting ffmpeg at the asked frame's time, counted from the video stream's first frame.
using System;
using System.Diagnostics;
using Calmeno.Stubs.FFmpeg;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.Util;

namespace Emgu.CV
{
    public class Capture : DisposableObject
    {
        private readonly string _fileName;
        private readonly int _width;
        private readonly int _height;
        private readonly double _frameRate;

        /// <summary>
        /// Seconds from the file's start to the video stream's first frame: ffmpeg's FLVs with sound
        /// start their video 23-25 ms after the sound.
        /// </summary>
        private readonly double _videoStart;
        private Process _decoder;

        /// <summary>
        /// The number of the frame QueryFrame gives next, counted from 0.
        /// </summary>
        private long _nextFrame;

        public Capture(string fileName)
        {
            var probe = Probe.Open(fileName);
            var video = probe == null ? null : probe.First("video");
            // Emgu CV 2.x throws this exception for a file it cannot open.
            if (video == null)
                throw new NullReferenceException("Unable to create capture from " + fileName);

            _fileName = fileName;
            _width = (int) Probe.Number(video, "width");
            _height = (int) Probe.Number(video, "height");
            _frameRate = Probe.FrameRate(video);
            _videoStart = probe.Start(video);
        }

        /// <summary>
        /// The next frame, or null after the last one.
        /// </summary>
        public Image<Bgr, byte> QueryFrame()
        {
            if (_decoder == null)
            {
                // Frames count from the video stream's first frame, as Emgu CV counts them; starting
                // half a frame early lands on the asked frame whatever the rounding of its time. The
                // output drops the frames read before it by their time. -vsync passthrough gives
                // every decoded frame once, as Emgu CV does.
                double rest;
                var seek = Tool.SeekBefore(_videoStart + (_nextFrame - 0.5) / _frameRate, out rest);
                _decoder = Tool.Start("ffmpeg",
                                      "-nostdin -v error -noautorotate " + seek + "-i " + Tool.Quote(_fileName) +
                                      (_nextFrame > 0 ? " -ss " + Tool.Seconds(rest) : "") +
                                      " -map 0:v:0 -vsync passthrough -f rawvideo -pix_fmt bgr24 pipe:1", false);
            }

            var bytes = new byte[_width * _height * 3];
            var output = _decoder.StandardOutput.BaseStream;
            int read = 0, count;
            while (read < bytes.Length && (count = output.Read(bytes, read, bytes.Length - read)) > 0)
                read += count;
            if (read < bytes.Length)
                return null;

            _nextFrame++;
            return new Image<Bgr, byte>(_width, _height, bytes);
        }

        /// <summary>
        /// CV_CAP_PROP_POS_MSEC: the time of the frame QueryFrame gives next.
        /// </summary>
        public double GetCaptureProperty(CAP_PROP index)
        {
            return index == CAP_PROP.CV_CAP_PROP_POS_MSEC ? _nextFrame * 1000 / _frameRate : 0;
        }

        /// <summary>
        /// CV_CAP_PROP_POS_MSEC: the next QueryFrame gives the frame nearest that time.
        /// </summary>
        public bool SetCaptureProperty(CAP_PROP property, double value)
        {
            if (property != CAP_PROP.CV_CAP_PROP_POS_MSEC)
                return false;

            _nextFrame = (long) Math.Round(value * _frameRate / 1000);
            StopDecoder();
            return true;
        }

        protected override void DisposeObject()
        {
            StopDecoder();
        }

        private void StopDecoder()
        {
            if (_decoder == null) return;
            Tool.Stop(_decoder);
            _decoder = null;
        }
    }
}
