/*
 * Lets the user pick a source video and encoding options, then converts it to FLV by running
 * ffmpeg.exe and then flvtool2.exe on a separate thread. Button_Click fills in the input path and
 * a matching ".flv" output path. Button_Click_1 locks the controls, builds the argument strings
 * for both tools and stores them in properties, then starts Coding with the window as its
 * argument. Coding runs each process and waits for it to exit, then hands EndCoding to the UI
 * thread, which unlocks the controls and starts a timer that clears the status text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Diagnostics;
using System.Windows.Threading;

using System.IO;

namespace CodingToFlv
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Started by EndCoding and stopped by its own tick, so it fires once, ten seconds after
        /// each conversion.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Set only by the deinterlace checkbox handlers, to "-deinterlace " or "". Before either
        /// handler runs it is null, which string concatenation treats as empty. The trailing space
        /// keeps it apart from the "-nr" that follows it in the ffmpeg arguments.
        /// </summary>
        private string _strDeinterlace;

        /// <summary>
        /// These are written on the UI thread before the worker thread starts and read only by
        /// Coding, so they must be set before Thread.Start.
        /// </summary>
        private string ParamFfmpeg { get; set; }
        private string ParamFlvtool2 { get; set; }
        private bool ShowDosWindows { get; set; }

        public Window1()
        {
            InitializeComponent();

            ShowDosWindows = false;

            // Index 0 means keep the source size; Button_Click_1 adds "-s" with the item text only
            // when SelectedIndex is not 0.
            Resolution.Items.Add("Не менять");
            Resolution.Items.Add("320x240");
            Resolution.Items.Add("352x288");
            Resolution.Items.Add("640x480");
            Resolution.Items.Add("640x360");
            Resolution.Items.Add("720x420");
            Resolution.Items.Add("720x576");
            Resolution.Items.Add("800x600");
            Resolution.Items.Add("320x180");
            Resolution.Items.Add("640x360");
            Resolution.Items.Add("512x288");
            Resolution.Items.Add("1024x576");
            Resolution.Items.Add("1280x720");
            Resolution.Items.Add("1920x1080");
            Resolution.SelectedIndex = 0;

            CheckBoxDeinterlace.IsChecked = false;

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(10); // интервал
            _timer.Tick += _timer_Tick;

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter =  "All media format|*.avi;*.wmv;*.asf;*.mpg;*.mpeg;*.mp4;*.divx;*.flv;*.mov"
              + "|Video Files(*.avi)|*.avi"
              + "|Video Files(*.wmv;*.asf)|*.wmv;*.asf"
              + "|Video Files(*.mpg;*.mpeg)|*.mpg;*.mpeg";

            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
            {
                InVideoFile.Text = openFileDialog.FileName;

                string strOut = openFileDialog.FileName;
                int i;
                // Scans backward to the last '.', leaving i at its index, so "C:\v\clip.avi" is
                // cut to "C:\v\clip" by Remove(i).
                for(i = strOut.Length - 1;i >= 0;i--)
                {
                    if(strOut[i] == '.')
                    {
                        break;
                    }
                }

                strOut = strOut.Remove(i);

                // The output path reuses the source base name with ".flv". For a source that is
                // already .flv, "_1" is appended so the encoder does not overwrite its own input,
                // e.g. "clip.flv" becomes "clip_1.flv". The comparison ignores case, so
                // ".FLV" gets the suffix too.
                if (string.Equals(Path.GetExtension(openFileDialog.FileName), ".flv", StringComparison.OrdinalIgnoreCase)) // если файл и имя выходного файла совпадают
                {
                  // добавляем к имени индекс
                  int index = 1;
                  strOut = strOut + "_" + index.ToString();
                }

                OutVideoFile.Text = strOut + ".flv";
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            string strInFile;
            string strOutFile;

            // Quoting keeps paths that contain spaces as single command-line arguments.
            strInFile = "\"" + InVideoFile.Text + "\"";
            strOutFile = "\"" + OutVideoFile.Text + "\"";

            // Options stay locked while the tools run; EndCoding re-enables the same eleven
            // controls.
            InVideoFile.IsEnabled = false;
            OutVideoFile.IsEnabled = false;
            OpenInVideoFile.IsEnabled = false;
            Resolution.IsEnabled = false;
            KeyFrame.IsEnabled = false;
            VideoBitrate.IsEnabled = false;
            AudioBitrate.IsEnabled = false;
            DoCoding.IsEnabled = false;
            IsShowDosWindows.IsEnabled = false;
            CheckBoxDeinterlace.IsEnabled = false;
            AspectRatio.IsEnabled = false;


            string strAspect;

            // An empty aspect box leaves out the "-aspect" option entirely.
            if (AspectRatio.Text == "") strAspect = "";
            else
              strAspect = " -aspect " + AspectRatio.Text;

            // Example with 640x480 selected, bitrate "500", key frame "250", audio "128", no
            // aspect and no deinterlace: -i "in" -vcodec libx264 -b 500k -g 250 -r 25 -nr 500 -s
            // 640x480 -acodec libmp3lame -ar 44100 -ac 2 -ab 128k -i_qfactor 0.71 -f flv -y "out".
            // The "-y" option lets ffmpeg overwrite an existing output file.
            if (Resolution.SelectedIndex != 0)
                ParamFfmpeg = "-i " + strInFile +
                              " -vcodec libx264 -b " + VideoBitrate.Text +
                              "k -g " + KeyFrame.Text + strAspect + " -r 25 " + _strDeinterlace +
                              "-nr 500 -s " + Resolution.Text +
                              " -acodec libmp3lame -ar 44100 -ac 2 -ab " + AudioBitrate.Text +
                              "k -i_qfactor 0.71 -f flv -y " + strOutFile;
            else
                ParamFfmpeg = "-i " + strInFile +
                              " -vcodec libx264 -b " + VideoBitrate.Text +
                              "k -g " + KeyFrame.Text + strAspect + " -r 25 " + _strDeinterlace +
                              "-nr 500 -acodec libmp3lame -ar 44100 -ac 2 -ab " + AudioBitrate.Text +              
                              "k -i_qfactor 0.71 -f flv -y " + strOutFile;

            // flvtool2 runs on ffmpeg's output file with the fixed options "-UkP".
            ParamFlvtool2 = "-UkP " + strOutFile;

            InfoStatusBarItem.Content = "Конвертится";
            ProgressConvert.IsIndeterminate = true;

            // The checkbox state is copied into a property because the worker thread cannot read
            // WPF controls, which belong to the UI thread.
            if (IsShowDosWindows.IsChecked == false) ShowDosWindows = false;
            else
                ShowDosWindows = true;

            Thread t = new Thread(Coding);
            t.Start(this);

        }

        public static void Coding(object obj)
        {
          Window1 wnd = obj as Window1;

          Process prFfmpeg = new Process();

          // UseShellExecute is false in both branches, so only CreateNoWindow decides whether a
          // console window appears.
          if (wnd.ShowDosWindows == false)
          {
            prFfmpeg.StartInfo.CreateNoWindow = true;
            prFfmpeg.StartInfo.UseShellExecute = false;
          }
          else
          {
            prFfmpeg.StartInfo.CreateNoWindow = false;
            prFfmpeg.StartInfo.UseShellExecute = false;
          }


          // Configure the process using the StartInfo properties.
            prFfmpeg.StartInfo.FileName = "ffmpeg.exe";
            prFfmpeg.StartInfo.Arguments = wnd.ParamFfmpeg;
            // The exit code is not read, so flvtool2 runs next whether or not ffmpeg succeeded. A
            // failure to start is reported and then skipped.
            try
            {
                prFfmpeg.Start();
                prFfmpeg.WaitForExit();
            }
            catch (Exception err)
            {
                // This message box is shown from the worker thread, not from the window's thread.
                MessageBox.Show("Программа не может запустить ffmpeg.exe");
            }


            Process process = new Process();

            if (wnd.ShowDosWindows == false)
            {
              process.StartInfo.CreateNoWindow = true;
              process.StartInfo.UseShellExecute = false;
            }
            else
            {
              process.StartInfo.CreateNoWindow = false;
              process.StartInfo.UseShellExecute = false;
            }

            // Configure the process using the StartInfo properties.
            process.StartInfo.FileName = "flvtool2.exe";
            process.StartInfo.Arguments = wnd.ParamFlvtool2;

            try
            {
                process.Start();
                process.WaitForExit();
            }
            catch (Exception err)
            {
                MessageBox.Show("Программа не может запустить flvtool2.exe");
            }

            // Dispatcher.Invoke blocks this thread until EndCoding has run on the UI thread, which
            // owns the controls it changes.
            wnd.Dispatcher.Invoke((Action)(() => wnd.EndCoding()));

        }

        public void EndCoding()
        {
          // The timer clears the "Выполнено" status after ten seconds.
          _timer.Start();
          InfoStatusBarItem.Content = "Выполнено";
          ProgressConvert.IsIndeterminate = false;
          InVideoFile.IsEnabled = true;
          OutVideoFile.IsEnabled = true;
          OpenInVideoFile.IsEnabled = true;
          Resolution.IsEnabled = true;
          KeyFrame.IsEnabled = true;
          VideoBitrate.IsEnabled = true;
          AudioBitrate.IsEnabled = true;
          DoCoding.IsEnabled = true;
          IsShowDosWindows.IsEnabled = true;
          CheckBoxDeinterlace.IsEnabled = true;
          AspectRatio.IsEnabled = true;
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
          InfoStatusBarItem.Content = "";
          // Stopping the timer here makes each Start produce exactly one tick.
          _timer.Stop();
        }

        private void CheckBoxDeinterlace_Checked(object sender, RoutedEventArgs e)
        {
          _strDeinterlace = "-deinterlace ";
        }

        private void CheckBoxDeinterlace_Unchecked(object sender, RoutedEventArgs e)
        {
          _strDeinterlace = "";
        }

    }
}
