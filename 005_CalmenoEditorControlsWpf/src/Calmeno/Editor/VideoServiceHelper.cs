/*
 * Edits project videos with long jobs run on a pool thread while a progress window is shown: clip,
 * delete-fragment, merge and add-audio encode to Windows Media through Expression Encoder, and FLV
 * conversion runs ffmpeg then yamdi as child processes. Each worker writes a time-prefixed file
 * beside its source and registers it through VideoListControl.CmdUpdateVideo.CreateVideo if that
 * file exists. FLV sources are encoded to .wmv first, then passed to ConvertToFlv with bitrates
 * and key-frame spacing taken from the encode profile. Cancellation goes through
 * ApiHelper.MarkupResizer.IsCanceled, which OnProgress polls for encoder jobs and a dispatcher
 * timer polls for the processes.
 */
#region

using Microsoft.Expression.Encoder;
using Calmeno.Editor.Controls.Wpf;
using Calmeno.Editor.ViewModel;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using Calmeno.Api;
using Calmeno.Log;
using Calmeno.Markup;

#endregion

namespace Calmeno.Editor
{
    /// <summary>
    /// The process handles, duration, progress and stop flag are instance fields shared between the
    /// ConvertToFlv worker thread and the timer callback, so overlapping conversions on one
    /// instance would share them.
    /// </summary>
    public class VideoServiceHelper:IVideoServiceHelper
    {
        /// <summary>
        /// Shown with the download link constant whenever an encoder job throws, whatever the
        /// cause.
        /// </summary>
        private string MsgExpressionEncoderNeedConst = "To use this functionality you need download Expression Encoder";

        /// <summary>
        /// Picks the total length out of ffmpeg's stderr header, e.g. "Duration: 00:01:40.00,"
        /// captures 00:01:40.00; the trailing comma is part of the match.
        /// </summary>
        private Regex _durationRegex =
            new Regex(@"Duration:\s+([0-9][0-9]:[0-9][0-9]:[0-9][0-9]\.[0-9][0-9])\,", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Picks the encoded position in seconds out of ffmpeg's progress lines, e.g. "... 512kB
        /// time=25.00 bitrate=..." captures 25.00.
        /// </summary>
        private Regex _progressRegex =
            new Regex(@"kB\s+time=([0-9]+\.[0-9]+)\s+bitrate", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Dispatcher handed to the cancel-polling timer in ConvertToFlv and to
        /// MessageWindow.ShowDialog when an encoder worker fails.
        /// </summary>
        public Dispatcher CurrentDispather { get; set; }

        public void ExecuteAddVideo(object parameter)
        {
            // Needs a selected video with a URI, because that file becomes the first part of the
            // merge.
            if (AvsProject.CurrentProject.Videos.SelectedItem == null || AvsProject.CurrentProject.Videos.SelectedItem.Uri == null)
                return;

            // The dialog calls AddVideo back with the chosen file's URI.
            ApiHelper.OpenFileDialog.ShowDialog(AddVideo);
        }

        /// <summary>
        /// Merges the selected video with the chosen one, selected video first, so the new file
        /// plays after it.
        /// </summary>
        private void AddVideo(Uri filePath)
        {
            // UnescapeDataString turns percent-escapes in the URI path back into characters so the
            // encoder receives a usable file path.
            string fname = Uri.UnescapeDataString(AvsProject.CurrentProject.Videos.SelectedItem.Uri.AbsolutePath);
            string fnameAdd = Uri.UnescapeDataString(filePath.AbsolutePath);

            MergeVideoFiles(new string[] { fname, fnameAdd });
        }

        /// <summary>
        /// Converts the given URI, or the selected video's URI when parameter is null, to FLV at a
        /// path the user picks, then adds the result to the video list.
        /// </summary>
        public void ExecuteConvertVideoToFlv(Uri parameter)
        {
            // Returns when nothing is selected, or when neither the parameter nor the selected
            // item supplies a URI.
            if (AvsProject.CurrentProject.Videos.SelectedItem == null || (AvsProject.CurrentProject.Videos.SelectedItem.Uri == null && parameter == null))
                return;


            Uri fileUri;
            if (parameter != null)
            {
                fileUri = parameter;
            }
            else
            {
                fileUri = AvsProject.CurrentProject.Videos.SelectedItem.Uri;
            }
            var dlg = new Microsoft.Win32.SaveFileDialog();

            string fname = Uri.UnescapeDataString(fileUri.AbsolutePath);

            // The dialog suggests the source name with .flv in the same folder, e.g. clip.avi
            // suggests clip.flv.
            string ext = Path.GetExtension(fname);
            if (ext != null)
            {
                string fnameOut = fname.Replace(ext, ".flv");

                dlg.DefaultExt = ".flv";
                dlg.Filter = "Flv (.flv)|*.flv";
                dlg.FileName = Path.GetFileName(fnameOut);
                dlg.InitialDirectory = Path.GetDirectoryName(fnameOut);
            }

            // ShowDialog returns a nullable bool; only an accepted dialog starts the conversion,
            // with fixed settings of 1000 kbit/s video, a key frame every 10 frames and 128 kbit/s
            // audio.
            if (dlg.ShowDialog().Value)
            {
                string fnameConvert = ConvertToFlv(fname, dlg.FileName, 1000, 10, 128, CurrentDispather);
                // _isStop is set by TimerStop when the user confirms cancelling, so a file left
                // over from a cancelled run is not added.
                if (File.Exists(fnameConvert) && !_isStop)
                {
                    VideoListControl.CmdUpdateVideo.CreateVideo(new Uri(fnameConvert));
                }
            }
        }

        /// <summary>
        /// Runs ffmpeg to encode fname to FLV, then yamdi to add metadata, on a pool thread;
        /// returns outFname whether or not the conversion succeeded, so callers check File.Exists
        /// before using it.
        /// </summary>
        public string ConvertToFlv(string fname, string outFname, int bitrate, uint keyFrame, int abitrate, Dispatcher disp)
        {
            // Everything in this lambda runs on the pool thread started below; errors are logged
            // rather than thrown, and the finally closes the progress window.
            Action action = () => 
                {
                    // The timer ticks every 500 ms on disp, so TimerStop runs on that
                    // dispatcher's thread. That is where the cancel flag is polled and the
                    // external processes are killed. It stops in finally, also when a run fails.
                    var timer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Normal, TimerStop, disp);
                    timer.Start();
                    try
                    {
                        // Resets the shared progress, duration and stop state left by an earlier
                        // run before the stderr handler or timer reads them.
                        _progressStep = 0;
                        _videoDuration = 0;

                        _isStop = false;
                        // Clears any cancel request from an earlier job so the timer does not
                        // prompt on its first tick.
                        ApiHelper.MarkupResizer.IsCanceled = false;

                        // ffmpeg arguments: H.264 video at bitrate kbit/s on one thread per
                        // processor, a key frame every keyFrame frames at 25 fps, MP3 audio at
                        // 44.1 kHz stereo and abitrate kbit/s, FLV container, and -y to overwrite
                        // outFname. With 1000, 10 and 128 this gives -b 1000k, -g 10 and -ab 128k.
                        var argument = string.Format(@"-i ""{0}"" -vcodec libx264", fname);
                        argument += string.Format(@" -b {0}k -threads {1}", bitrate, Environment.ProcessorCount);
                        argument += string.Format(@" -g {0} -r 25 -nr 500 -acodec libmp3lame -ar 44100 -ac 2", keyFrame);
                        argument += string.Format(@" -ab {0}k -i_qfactor 0.71 -f flv", abitrate);
                        argument += string.Format(@" -y ""{0}""", outFname);


                        // yamdi reads the finished FLV and writes outFname.tmp, which later
                        // replaces the original.
                        var yamdiArguments = string.Format(@"-i ""{0}"" -o ""{1}.tmp"" -c ""Calmeno Editor http://video-editor.example"" -s -k", outFname, outFname);

                        // Stderr is redirected because ffmpeg writes both the duration header and
                        // the progress lines there; the process runs without a shell or window.
                        _ffmpegProcess = new Process
                        {
                            StartInfo = new ProcessStartInfo
                            {
                                CreateNoWindow = true,
                                UseShellExecute = false,
                                FileName = AppDomain.CurrentDomain.BaseDirectory + "ffmpeg.exe",
                                Arguments = argument,
                                RedirectStandardError = true,
                            }
                        };

                        // Runs on a pool thread for each stderr line once BeginErrorReadLine
                        // starts; empty data, including the null sent at end of stream, is
                        // skipped.
                        _ffmpegProcess.ErrorDataReceived += (s, e) =>
                                                                 {
                                                                     if (string.IsNullOrEmpty(e.Data))
                                                                         return;

                                                                     var match = _durationRegex.Match(e.Data);
                                                                     if (match.Groups.Count == 2)
                                                                     {
                                                                         try
                                                                         {
                                                                             // Duration is kept in seconds: 00:01:40.00 parses to
                                                                             // 100000 ms, and multiplying by 0.001 gives 100.
                                                                             _videoDuration = TimeSpan.Parse(_durationRegex.Match(e.Data).Groups[1].ToString()).TotalMilliseconds * 0.001;
                                                                         }
                                                                         catch (Exception ex)
                                                                         {
                                                                             BugReporter.Log(ex);
                                                                         }
                                                                     }
                                                                     match = _progressRegex.Match(e.Data);
                                                                     if (match.Groups.Count == 2)
                                                                     {
                                                                         // Percent done is position over duration, parsed as
                                                                         // en-US so the dot is the decimal separator; e.g.
                                                                         // 25.00 of 100 s gives 25. Before a duration line
                                                                         // has been seen, _videoDuration is 0 and a positive
                                                                         // time divides to infinity, which the check below
                                                                         // resets to 0.
                                                                         _progressStep = double.Parse(_progressRegex.Match(e.Data).Groups[1].ToString(), System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) * 100 / _videoDuration;
                                                                         if (_progressStep > 100)
                                                                             _progressStep = 0;

                                                                         ApiHelper.MarkupResizer.SetProgress(_progressStep);
                                                                     }
                                                                 };

                        // Reading starts only after Start, and WaitForExit blocks the worker until
                        // ffmpeg ends, including when TimerStop kills it.
                        _ffmpegProcess.Start();
                        _ffmpegProcess.BeginErrorReadLine();
                        _ffmpegProcess.WaitForExit();
                        _ffmpegProcess.Close();
                        // Progress is forced to 100 once ffmpeg has exited.
                        ApiHelper.MarkupResizer.SetProgress(100);

                        _yamdiProcess = new Process
                        {
                            StartInfo = new ProcessStartInfo
                            {
                                CreateNoWindow = true,
                                UseShellExecute = false,
                                FileName = AppDomain.CurrentDomain.BaseDirectory + "yamdi.exe",
                                Arguments = yamdiArguments,
                            }
                        };
                        // yamdi starts only after ffmpeg has exited, since it reads the file
                        // ffmpeg wrote.
                        _yamdiProcess.Start();
                        _yamdiProcess.WaitForExit();
                        // Delete then Move puts the metadata-enriched .tmp under the original
                        // name; File.Move does not overwrite an existing file, so the delete must
                        // come first.
                        File.Delete(outFname);
                        File.Move(outFname + ".tmp", outFname);
                        // Nulling the handles stops TimerStop from trying to kill processes that
                        // have already finished.
                        _ffmpegProcess.Dispose();
                        _ffmpegProcess = null;
                        _yamdiProcess.Dispose();
                        _yamdiProcess = null;
                    }
                    catch (Exception ex)
                    {
                        BugReporter.Log(ex);
                    }
                    finally
                    {
                        // Stopping the timer here ends cancel polling even when a step threw.
                        timer.Stop();
                        ApiHelper.MarkupResizer.Close();
                    }
                };

            // The worker starts on a pool thread before the progress window is shown; EndInvoke
            // then blocks the caller until the worker is done.
            IAsyncResult r = action.BeginInvoke(null, null);
            ApiHelper.MarkupResizer.Show("Converting movie...", true, true);
            action.EndInvoke(r);

            return outFname;
        }

        public bool IsVideoConversionRequired(Uri fileUri)
        {
            // This is a case-sensitive substring check on the whole path, so "video.FLV" counts as
            // needing conversion.
            if (fileUri.AbsolutePath.IndexOf(".flv") == -1)
                return true;

            bool result = false;

            MediaInfoLib.MediaInfo MI = new MediaInfoLib.MediaInfo();

            if (MI.Open(fileUri.LocalPath) > 0)
            {
                // The Inform template limits the report to the video stream's format profile
                // string.
                MI.Option("Inform", "Video;%Format_Profile%");

                string profileName = MI.Inform();

                if (string.IsNullOrEmpty(profileName) || !profileName.Contains("Baseline"))
                    result = true;
            }
            // Close runs whether or not Open succeeded.
            MI.Close();
            return result;
        }
        
        /// <summary>
        /// Timer tick from ConvertToFlv, run on the thread of the dispatcher it was given: asks for
        /// confirmation when a cancel was requested, otherwise caps the shown progress at 100.
        /// </summary>
        private void TimerStop(object sender, EventArgs args)
        {
            if (ApiHelper.MarkupResizer.IsCanceled)
            {
                var answer = ErrorWindow.ShowStaticInfoExt("You really want to cancel the conversion process?", null);
                // Any answer other than Yes clears the request, so the conversion goes on and the
                // next tick does not ask again.
                if (answer != MessageBoxResult.Yes)
                {
                    ApiHelper.MarkupResizer.IsCanceled = false;

                    return;
                }
                // Kills whichever external process is still running; errors are swallowed because
                // a process can exit between the HasExited check and Kill.
                try
                {
                    if (_ffmpegProcess != null && !_ffmpegProcess.HasExited)
                        _ffmpegProcess.Kill();

                    if (_yamdiProcess != null && !_yamdiProcess.HasExited)
                        _yamdiProcess.Kill();
                }
                catch
                {
                }
                // Read by ExecuteConvertVideoToFlv after the run, so that a cancelled output is
                // not added.
                _isStop = true;
                return;
            }
            try
            {
                // Clamps a stored progress above 100 before showing it.
                if (_progressStep > 100)
                {
                    _progressStep = 100;
                    ApiHelper.MarkupResizer.SetProgress(_progressStep);
                }
            }
            catch (Exception ex)
            {
                BugReporter.Log(ex);
            }
        }
        /// <summary>
        /// Set and cleared by the ConvertToFlv worker, and read by TimerStop to kill the current
        /// ffmpeg or yamdi run.
        /// </summary>
        private Process _ffmpegProcess;
        private Process _yamdiProcess;
        /// <summary>
        /// Source length in seconds from ffmpeg's Duration line; used as the divisor for progress.
        /// </summary>
        private double _videoDuration = 0;
        /// <summary>
        /// Last percent computed by the ffmpeg stderr handler.
        /// </summary>
        public double _progressStep = 0;
        /// <summary>
        /// True once the user has confirmed cancelling a conversion; reset at the start of each
        /// run.
        /// </summary>
        private bool _isStop = false;
        /// <summary>
        /// Passed with the message text to MessageWindow.ShowDialog when an encoder job fails.
        /// </summary>
        private const string ExpressionEncoderLinkConst = "http://www.microsoft.com/downloads/en/details.aspx?FamilyID=5c3c5f97-678c-4c99-a7fc-f84f320c626f&displaylang=en";

        /// <summary>
        /// Cuts the selected frame range out of the selected video, then clears the selection.
        /// </summary>
        public void ExecuteDeleteVideoFragment(object parameter)
        {
            if (AvsProject.CurrentProject.Videos.SelectedItem == null || AvsProject.CurrentProject.Videos.SelectedItem.Uri == null)
                return;

            string fname = Uri.UnescapeDataString(AvsProject.CurrentProject.Videos.SelectedItem.Uri.AbsolutePath);
            double frameRate = (AvsProject.CurrentProject.Videos.SelectedItem.FrameRate);
            uint beginTimeMS;
            uint endTimeMS;

            var range = AvsProject.CurrentProject.Videos.SelectedItem.SelectedRange;
            // Frames to milliseconds: 250 frames at 25 fps gives 250000 / 25 = 10000 ms. The uint
            // cast drops any fraction.
            beginTimeMS = (uint)((range.Start * 1000) / frameRate);
            endTimeMS = (uint)(((AvsProject.CurrentProject.Videos.SelectedItem.SelectedRange.End * 1000) / frameRate));

            // Both ends at 0 means no range is selected, so an error message is shown instead of
            // encoding.
            if (beginTimeMS == 0 && endTimeMS == 0)
            {
                ErrorWindow.ShowStaticError("Сначала необходимо выбрать видео фрагмент.");
                return;
            }

            DeleteVideoFragment(fname, TimeSpan.FromMilliseconds(beginTimeMS), TimeSpan.FromMilliseconds(endTimeMS));
            // The range is reset after DeleteVideoFragment returns, which is after its encode and
            // any FLV conversion have finished.
            AvsProject.CurrentProject.Videos.SelectedItem.SelectedRange = new UInt32Range(0, 0);
        }

        public void ExecuteClipVideoFragment(object parameter)
        {
            // Uses the same frame-to-time conversion and empty-range check as
            // ExecuteDeleteVideoFragment, but keeps only the selected range instead of removing
            // it.
            if (AvsProject.CurrentProject.Videos.SelectedItem == null || AvsProject.CurrentProject.Videos.SelectedItem.Uri == null)
                return;

            string fname = Uri.UnescapeDataString(AvsProject.CurrentProject.Videos.SelectedItem.Uri.AbsolutePath);
            double frameRate = (AvsProject.CurrentProject.Videos.SelectedItem.FrameRate);
            uint beginTimeMS;
            uint endTimeMS;

            var range = AvsProject.CurrentProject.Videos.SelectedItem.SelectedRange;
            beginTimeMS = (uint)((range.Start * 1000) / frameRate);
            endTimeMS = (uint)(((AvsProject.CurrentProject.Videos.SelectedItem.SelectedRange.End * 1000) / frameRate));

            if (beginTimeMS == 0 && endTimeMS == 0)
            {
                ErrorWindow.ShowStaticError("Сначала необходимо выбрать видео фрагмент.");
                return;
            }

            ClipVideoFragment(fname, TimeSpan.FromMilliseconds(beginTimeMS), TimeSpan.FromMilliseconds(endTimeMS));
            AvsProject.CurrentProject.Videos.SelectedItem.SelectedRange = new UInt32Range(0, 0);
       }

        /// <summary>
        /// Добавить аудиофайл
        /// </summary>
        public void ExecuteAddAudioFile(object parameter)
        {
            // The dialog calls AddAudioFile back with the chosen audio file.
            ApiHelper.OpenAudioFileDialog.ShowDialog(AddAudioFile);
        }

        /// <summary>
        /// Добавляет аудио к видео
        /// </summary>
        /// <param name="afile"></param>
        public void AddAudioFile(Uri afile)
        {
            // Mixes the chosen audio into the selected video as a looping overlay and adds the
            // encoded result to the list; returns when no video with a URI is selected.
            if (AvsProject.CurrentProject.Videos.SelectedItem == null || AvsProject.CurrentProject.Videos.SelectedItem.Uri == null)
                return;


            string aname = Uri.UnescapeDataString(afile.AbsolutePath);

            string fname = Uri.UnescapeDataString(AvsProject.CurrentProject.Videos.SelectedItem.Uri.AbsolutePath);

            //set default bitrate
            int bitrate = 500;

            // These are defaults for the FLV pass that the worker overwrites from the encode
            // profile; the lambda captures these locals, so the values it sets are visible here
            // after EndInvoke.
            uint keyFrame = 10;

            int abitrate = 128;

            string directory = Path.GetDirectoryName(fname);
            string fileExtension = Path.GetExtension(fname);
            // hh is the 12-hour clock, so at 3:05:09 PM the output for movie.avi is
            // 030509_movie.avi in the same folder.
            string prefix = DateTime.Now.ToString("hhmmss_");

            string fnameOut = directory + "\\" + prefix + Path.GetFileName(fname);

            bool isFlv = false;
            // An FLV source is encoded to a .wmv of the same prefixed name, then converted back to
            // .flv after the job.
            if (fileExtension.Equals(".flv", StringComparison.InvariantCultureIgnoreCase))
            {
                // меняем расширение для возможности выбора файла для convert2flv
                fnameOut = Path.ChangeExtension(fnameOut, ".wmv");
                isFlv = true;
            }

            Action action = () =>
                {
                    try
                    {
                        ApiHelper.MarkupResizer.IsCanceled = false;

                        // Create the encoding job.
                        Job job = new Job();

                        // Create a media item for the job.
                        MediaItem mediaItem = new MediaItem(fname);

                        // The source audio gain is 0 and the overlay gain is 1; the overlay loops
                        // and ends at the video's duration, so the new track covers the whole
                        // clip.
                        mediaItem.AudioGainLevel = 0;

                        mediaItem.AudioOverlayLoop = true;
                        mediaItem.AudioOverlayEndTime = mediaItem.FileDuration;
                        mediaItem.AudioOverlayGainLevel = 1;
                        mediaItem.AudioOverlayFileName = aname;


                        // Specify the output format.
                        mediaItem.OutputFormat = new WindowsMediaOutputFormat();
                        // The output keeps the source video profile when Expression Encoder
                        // provides one, otherwise it uses VC-1 at the first video stream's size
                        // and 500 kbit/s.
                        if (mediaItem.SourceVideoProfile != null)
                        {
                            mediaItem.OutputFormat.VideoProfile = mediaItem.SourceVideoProfile;
                        }
                        else
                        {
                            mediaItem.OutputFormat.VideoProfile = new Microsoft.Expression.Encoder.Profiles.AdvancedVC1VideoProfile
                                                                       {
                                                                           Size = mediaItem.MainMediaFile.VideoStreams[0].VideoSize,
                                                                           Bitrate = new Microsoft.Expression.Encoder.Profiles.ConstantBitrate(500)
                                                                       };
                        }

                        // The chosen profile's bitrate is passed to the later ffmpeg pass; 0 falls
                        // back to 500.
                        bitrate = mediaItem.OutputFormat.VideoProfile.Bitrate.BitrateValue;
                        if (bitrate == 0)
                            bitrate = 500;

                        // Key-frame distance in frames: a 5 s distance at 25 fps gives 5000 × 25 /
                        // 1000 = 125; 0 falls back to 10.
                        keyFrame = (uint)((mediaItem.OutputFormat.VideoProfile.KeyFrameDistance.TotalMilliseconds * mediaItem.MainMediaFile.VideoStreams[0].FrameRate) / 1000);
                        if (keyFrame == 0)
                            keyFrame = 10;

                        // Audio keeps the source profile when one is present, else a default WMA
                        // profile; its bitrate, or 128 when that is 0, is passed to ffmpeg.
                        if (mediaItem.SourceAudioProfile != null)
                        {
                            mediaItem.OutputFormat.AudioProfile = mediaItem.SourceAudioProfile;
                        }
                        else
                        {
                            mediaItem.OutputFormat.AudioProfile = new Microsoft.Expression.Encoder.Profiles.WmaAudioProfile();
                        }

                        abitrate = mediaItem.OutputFormat.AudioProfile.Bitrate.BitrateValue;
                        if (abitrate == 0)
                            abitrate = 128;

                        // Add the media item to the job.
                        job.MediaItems.Add(mediaItem);

                        // OnProgress forwards progress and cancels the job when the progress
                        // window's cancel flag is set.
                        job.EncodeProgress += OnProgress;

                        // Specify that the output should not be placed in a subfolder of the project name.
                        job.CreateSubfolder = false;

                        // Specify the output directory.
                        job.OutputDirectory = directory;

                        // Only a file name is given; the job writes it into directory because
                        // CreateSubfolder is false.
                        job.DefaultMediaOutputFileName = Path.GetFileName(fnameOut);

                        // Encode the job.
                        job.Encode();
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the job, not only a missing encoder, shows the download
                        // message on CurrentDispather and is logged; the finally then closes the
                        // progress window.
                        MessageWindow.ShowDialog(CurrentDispather, MsgExpressionEncoderNeedConst, ExpressionEncoderLinkConst);
                        BugReporter.Log(ex);
                    }
                    finally
                    {
                        ApiHelper.MarkupResizer.Close();
                    }
                };

            // Same pattern as ConvertToFlv: start on a pool thread, show the progress window, then
            // block in EndInvoke until the job ends.
            IAsyncResult r = action.BeginInvoke(null, null);
            ApiHelper.MarkupResizer.Show("Add audio file...", true, true);
            action.EndInvoke(r);

            // The .wmv result goes through ConvertToFlv, and fnameOut then names the .flv file.
            if (isFlv)
            {
                string ext = Path.GetExtension(fnameOut);
                var fnameConvert = fnameOut.Replace(ext, ".flv");
                fnameOut = ConvertToFlv(fnameOut, fnameConvert, bitrate, keyFrame, abitrate, CurrentDispather);
            }

            // Only a file that was actually written is registered, so a failed or cancelled job
            // adds nothing.
            if (File.Exists(fnameOut))
            {
                VideoListControl.CmdUpdateVideo.CreateVideo(new Uri(fnameOut));
            }
        }

        /// <summary>
        /// Encodes fname without the span from beginTime to endTime and registers the result;
        /// returns true in every case, so success shows only as the new file in the list.
        /// </summary>
        public bool DeleteVideoFragment(string fname, TimeSpan beginTime, TimeSpan endTime)
        {
            //set default bitrate
            int bitrate = 500;

            uint keyFrame = 10;

            int abitrate = 128;

            string directory = Path.GetDirectoryName(fname);
            string fileExtension = Path.GetExtension(fname);
            string prefix = DateTime.Now.ToString("hhmmss_");

            string fnameOut = directory + "\\" + prefix + Path.GetFileName(fname);

            bool isFlv = false;
            if (fileExtension.Equals(".flv", StringComparison.InvariantCultureIgnoreCase))
            {
                // меняем расширение для возможности выбора файла для convert2flv
                fnameOut = Path.ChangeExtension(fnameOut, ".wmv");
                isFlv = true;
            }
            Action action = () =>
            {
                try
                {
                    ApiHelper.MarkupResizer.IsCanceled = false;
                    // Create the encoding job.
                    Job job = new Job();

                    // Create a media item for the job.
                    MediaItem mediaItem = new MediaItem(fname);

                    // Specify the output format.
                    mediaItem.OutputFormat = new WindowsMediaOutputFormat();

                    if (mediaItem.SourceVideoProfile != null)
                    {
                        mediaItem.OutputFormat.VideoProfile = mediaItem.SourceVideoProfile;
                    }
                    else
                    {
                        mediaItem.OutputFormat.VideoProfile = new Microsoft.Expression.Encoder.Profiles.AdvancedVC1VideoProfile
                                                                   {
                                                                       Size = mediaItem.MainMediaFile.VideoStreams[0].VideoSize,
                                                                       Bitrate = new Microsoft.Expression.Encoder.Profiles.ConstantBitrate(500)
                                                                   };
                    }

                    bitrate = mediaItem.OutputFormat.VideoProfile.Bitrate.BitrateValue;
                    if (bitrate == 0)
                        bitrate = 500;

                    keyFrame = (uint)((mediaItem.OutputFormat.VideoProfile.KeyFrameDistance.TotalMilliseconds * mediaItem.MainMediaFile.VideoStreams[0].FrameRate) / 1000);
                    if (keyFrame == 0)
                        keyFrame = 10;

                    if (mediaItem.SourceAudioProfile != null)
                    {
                        mediaItem.OutputFormat.AudioProfile = mediaItem.SourceAudioProfile;
                    }
                    else
                    {
                        mediaItem.OutputFormat.AudioProfile = new Microsoft.Expression.Encoder.Profiles.WmaAudioProfile();
                    }

                    abitrate = mediaItem.OutputFormat.AudioProfile.Bitrate.BitrateValue;
                    if (abitrate == 0)
                        abitrate = 128;

                    // A range that starts at 0 keeps one clip from endTime to the end; otherwise
                    // the first clip is cut to 0..beginTime and a second clip from endTime to the
                    // end is added. E.g. removing 10 s to 20 s from a 60 s file keeps 0–10 and
                    // 20–60, a 50 s result.
                    if (beginTime == TimeSpan.FromSeconds(0))
                    {
                        mediaItem.Sources[0].Clips[0].StartTime = endTime;
                        mediaItem.Sources[0].Clips[0].EndTime = mediaItem.Sources[0].MediaFile.Duration;
                    }
                    else
                    {
                        mediaItem.Sources[0].Clips[0].StartTime = TimeSpan.FromSeconds(0);
                        mediaItem.Sources[0].Clips[0].EndTime = beginTime;
                        mediaItem.Sources[0].Clips.Add(new Clip());
                        mediaItem.Sources[0].Clips[1].StartTime = endTime;
                        mediaItem.Sources[0].Clips[1].EndTime = mediaItem.Sources[0].MediaFile.Duration;
                    }

                    job.MediaItems.Add(mediaItem);

                    job.EncodeProgress += OnProgress;

                    // Specify that the output should not be placed in a subfolder of the project name.
                    job.CreateSubfolder = false;

                    // Specify the output directory.
                    job.OutputDirectory = directory;

                    job.DefaultMediaOutputFileName = Path.GetFileName(fnameOut);

                    // Encode the job.
                    job.Encode();
                }
                catch (Exception ex)
                {
                    MessageWindow.ShowDialog(CurrentDispather, MsgExpressionEncoderNeedConst, ExpressionEncoderLinkConst);
                    BugReporter.Log(ex);
                }
                finally
                {
                    ApiHelper.MarkupResizer.Close();
                }
            };

            IAsyncResult r = action.BeginInvoke(null, null);
            ApiHelper.MarkupResizer.Show("Delete video fragment", true, true);
            action.EndInvoke(r);

            if (isFlv)
            {
                string ext = Path.GetExtension(fnameOut);
                var fnameConvert = fnameOut.Replace(ext, ".flv");
                fnameOut = ConvertToFlv(fnameOut, fnameConvert, bitrate, keyFrame, abitrate, CurrentDispather);
            }

            if (File.Exists(fnameOut))
            {
                VideoListControl.CmdUpdateVideo.CreateVideo(new Uri(fnameOut));
            }
            return true;
        }

        /// <summary>
        /// Encodes only the span from beginTime to endTime of fname into a new prefixed file and
        /// registers it; returns true in every case.
        /// </summary>
        public bool ClipVideoFragment(string fname, TimeSpan beginTime, TimeSpan endTime)
        {
            //set default bitrate
            int bitrate = 500;

            uint keyFrame = 10;

            int abitrate = 128;

            string directory = Path.GetDirectoryName(fname);
            string fileExtension = Path.GetExtension(fname);
            string prefix = DateTime.Now.ToString("hhmmss_");

            string fnameOut = directory + "\\" + prefix + Path.GetFileName(fname);

            bool isFlv = false;
            if (fileExtension != null && fileExtension.Equals(".flv", StringComparison.InvariantCultureIgnoreCase))
            {
                // меняем расширение для возможности выбора файла для convert2flv
                fnameOut = Path.ChangeExtension(fnameOut, ".wmv");
                isFlv = true;
            }
            Action action = () =>
                {
                    try
                    {
                        ApiHelper.MarkupResizer.IsCanceled = false;
                        // Create the encoding job.
                        Job job = new Job();

                        // Create a media item for the job.
                        MediaItem mediaItem = new MediaItem(fname);

                        // Specify the output format.
                        mediaItem.OutputFormat = new WindowsMediaOutputFormat();

                        if (mediaItem.SourceVideoProfile != null)
                        {
                            mediaItem.OutputFormat.VideoProfile = mediaItem.SourceVideoProfile;
                        }
                        else
                        {
                            mediaItem.OutputFormat.VideoProfile = new Microsoft.Expression.Encoder.Profiles.AdvancedVC1VideoProfile
                                                                       {
                                                                           Size = mediaItem.MainMediaFile.VideoStreams[0].VideoSize,
                                                                           Bitrate = new Microsoft.Expression.Encoder.Profiles.ConstantBitrate(500)
                                                                       };
                        }

                        bitrate = mediaItem.OutputFormat.VideoProfile.Bitrate.BitrateValue;
                        if (bitrate == 0)
                            bitrate = 500;

                        keyFrame = (uint)((mediaItem.OutputFormat.VideoProfile.KeyFrameDistance.TotalMilliseconds * mediaItem.MainMediaFile.VideoStreams[0].FrameRate) / 1000);
                        if (keyFrame == 0)
                            keyFrame = 10;

                        if (mediaItem.SourceAudioProfile != null)
                        {
                            mediaItem.OutputFormat.AudioProfile = mediaItem.SourceAudioProfile;
                        }
                        else
                        {
                            mediaItem.OutputFormat.AudioProfile = new Microsoft.Expression.Encoder.Profiles.WmaAudioProfile();
                        }

                        abitrate = mediaItem.OutputFormat.AudioProfile.Bitrate.BitrateValue;
                        if (abitrate == 0)
                            abitrate = 128;

                        // The first clip is narrowed to the selected span, e.g. 10 s to 20 s
                        // yields a 10 s file.
                        mediaItem.Sources[0].Clips[0].StartTime = beginTime;
                        mediaItem.Sources[0].Clips[0].EndTime = endTime;

                        job.MediaItems.Add(mediaItem);

                        job.EncodeProgress += OnProgress;

                        // Specify that the output should not be placed in a subfolder of the project name.
                        job.CreateSubfolder = false;

                        // Specify the output directory.
                        job.OutputDirectory = directory;

                        job.DefaultMediaOutputFileName = Path.GetFileName(fnameOut);

                        // Encode the job.
                        job.Encode();
                    }
                    catch (Exception ex)
                    {
                        MessageWindow.ShowDialog(CurrentDispather, MsgExpressionEncoderNeedConst, ExpressionEncoderLinkConst);
                        BugReporter.Log(ex);
                    }
                    finally
                    {
                        ApiHelper.MarkupResizer.Close();
                    }
                };

            IAsyncResult r = action.BeginInvoke(null, null);
            ApiHelper.MarkupResizer.Show("Clip video fragment...", true, true);
            action.EndInvoke(r);

            if (isFlv)
            {
                string ext = Path.GetExtension(fnameOut);
                var fnameConvert = fnameOut.Replace(ext, ".flv");
                fnameOut = ConvertToFlv(fnameOut, fnameConvert, bitrate, keyFrame, abitrate, CurrentDispather);
            }

            if (File.Exists(fnameOut))
            {
                VideoListControl.CmdUpdateVideo.CreateVideo(new Uri(fnameOut));
            }
            return true;
        }

        /// <summary>
        /// Concatenates the files in argument order into one encode named after the first file;
        /// returns false for fewer than two paths and true otherwise.
        /// </summary>
        public bool MergeVideoFiles(params string[] args)
        {
            if (args.Length < 2)
                return false;

            string directory = Path.GetDirectoryName(args[0]);
            string prefix = DateTime.Now.ToString("hhmmss_");

            // The output sits beside the first file with the time prefix, e.g. 030509_a.flv,
            // renamed to .wmv for the encode when the first file is FLV.
            string fname = directory + "\\" + prefix + Path.GetFileName(args[0]);
            string fileExtension = Path.GetExtension(fname);

            bool isFlv = false;
            if (fileExtension.Equals(".flv", StringComparison.InvariantCultureIgnoreCase))
            {
                // меняем расширение для возможности выбора файла для convert2flv
                fname = Path.ChangeExtension(fname, ".wmv");
                isFlv = true;
            }

            //set default bitrate
            int bitrate = 500;

            int abitrate = 128;

            uint keyFrame = 10;

            Action action = () =>
                {
                    try
                    {
                        ApiHelper.MarkupResizer.IsCanceled = false;

                        // Create the encoding job.
                        Job job = new Job();

                        // Create a media item for the job.
                        MediaItem mediaItem = new MediaItem(args[0]);

                        // Specify the output format.
                        mediaItem.OutputFormat = new WindowsMediaOutputFormat();

                        if (mediaItem.SourceVideoProfile != null)
                        {
                            mediaItem.OutputFormat.VideoProfile = mediaItem.SourceVideoProfile;
                        }
                        else
                        {
                            mediaItem.OutputFormat.VideoProfile = new Microsoft.Expression.Encoder.Profiles.AdvancedVC1VideoProfile
                                                                       {
                                                                           Size = mediaItem.MainMediaFile.VideoStreams[0].VideoSize,
                                                                           Bitrate = new Microsoft.Expression.Encoder.Profiles.ConstantBitrate(500)
                                                                       };
                        }

                        bitrate = mediaItem.OutputFormat.VideoProfile.Bitrate.BitrateValue;
                        if (bitrate == 0)
                            bitrate = 500;

                        keyFrame = (uint)((mediaItem.OutputFormat.VideoProfile.KeyFrameDistance.TotalMilliseconds * mediaItem.MainMediaFile.VideoStreams[0].FrameRate) / 1000);
                        if (keyFrame == 0)
                            keyFrame = 10;

                        if (mediaItem.SourceAudioProfile != null)
                        {
                            mediaItem.OutputFormat.AudioProfile = mediaItem.SourceAudioProfile;
                        }
                        else
                        {
                            mediaItem.OutputFormat.AudioProfile = new Microsoft.Expression.Encoder.Profiles.WmaAudioProfile();
                        }

                        abitrate = mediaItem.OutputFormat.AudioProfile.Bitrate.BitrateValue;
                        if (abitrate == 0)
                            abitrate = 128;

                        // Add the media item to the job.
                        job.MediaItems.Add(mediaItem);

                        // Each further file becomes another source of the same media item, so the
                        // files play after args[0] in the order given.
                        for (int i = 1; i < args.Length; i++)
                        {
                            mediaItem.Sources.Add(new Source(args[i]));
                        }
                        job.EncodeProgress += OnProgress;

                        // Specify that the output should not be placed in a subfolder of the project name.
                        job.CreateSubfolder = false;

                        // Specify the output directory.
                        job.OutputDirectory = directory;

                        job.DefaultMediaOutputFileName = Path.GetFileName(fname);

                        // Encode the job.
                        job.Encode();
                    }
                    catch (Exception ex)
                    {
                        MessageWindow.ShowDialog(CurrentDispather, MsgExpressionEncoderNeedConst, ExpressionEncoderLinkConst);
                        BugReporter.Log(ex);
                    }
                    finally
                    {
                        ApiHelper.MarkupResizer.Close();
                    }
                };

            IAsyncResult r = action.BeginInvoke(null, null);
            ApiHelper.MarkupResizer.Show("Merge video files...", true, true);
            action.EndInvoke(r);

            if (isFlv)
            {
                string ext = Path.GetExtension(fname);
                var fnameConvert = fname.Replace(ext, ".flv");
                fname = ConvertToFlv(fname, fnameConvert, bitrate, keyFrame, abitrate, CurrentDispather);
            }

            if (File.Exists(fname))
            {
                VideoListControl.CmdUpdateVideo.CreateVideo(new Uri(fname));
            }
            return true;
        }

        /// <summary>
        /// Returns false without checking anything.
        /// </summary>
        public bool CheckExpressionEncoderFunctional()
        {
            return false;
        }

        /// <summary>
        /// EncodeProgress handler shared by the four Expression Encoder workers: cancels the job
        /// when a cancel was requested on the progress window, otherwise shows args.Progress.
        /// Unlike TimerStop, it asks for no confirmation.
        /// </summary>
        private void OnProgress(object sender, EncodeProgressEventArgs args)//Canceling
        {
            if(ApiHelper.MarkupResizer.IsCanceled)
            {
                args.Cancel = true;
                return;
            }
            ApiHelper.MarkupResizer.SetProgress(args.Progress);
        }
    }
}
