/*
 * Builds and runs the player window: it registers the API helpers, creates a statistics manager
 * and an InteractivePlayer for the file in args[0], and docks a row of playback buttons and a
 * volume slider under the scaled video.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Calmeno.Api;
using Calmeno.Player.Api.Implementation;
using Calmeno.Player.Statistics;

namespace Calmeno.Player
{
    /// <summary>
    /// Starts the player on the project file named on the command line:
    /// Calmeno.Player.exe project.avs. Statistics go to the address of the StatisticsUri setting.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The helpers are registered before the player is built, because its constructor opens
            // the project through ApiHelper.UriResolver.
            ApiHelper.Initialize(new BitmapConverter());
            ApiHelper.Initialize(new ToggleFullscreen());
            ApiHelper.Initialize(new UriResolver());

            App app = new App();
            StatisticsManager statisticsManager = new StatisticsManager(new Uri(ConfigurationManager.AppSettings["StatisticsUri"]));
            InteractivePlayer player = new InteractivePlayer(args[0], statisticsManager);

            // Under the video: play, pause, volume and full screen.
            Button play = new Button { Content = "Play", Margin = new Thickness(2) };
            play.Click += (sender, e) => player.Play();
            Button pause = new Button { Content = "Pause", Margin = new Thickness(2) };
            pause.Click += (sender, e) => player.Pause();
            VolumeSlider volume = new VolumeSlider { Width = 100, Margin = new Thickness(2) };
            // The two-way binding keeps the slider and the media element's Volume in step
            // whichever one changes.
            volume.SetBinding(VolumeSlider.VolumeProperty, new Binding("Volume") { Source = player.MediaElementVideo, Mode = BindingMode.TwoWay });
            Button fullscreen = new Button { Content = "Full screen", Margin = new Thickness(2) };
            fullscreen.Click += (sender, e) => ApiHelper.ToggleFullscreen.ToggleFullscreen();

            StackPanel bar = new StackPanel { Orientation = Orientation.Horizontal, Children = { play, pause, volume, fullscreen } };
            DockPanel.SetDock(bar, Dock.Bottom);
            // The bar goes in first, since a DockPanel's last child fills the rest; the Viewbox
            // scales the player, which is sized to the video's pixels.
            DockPanel root = new DockPanel { Children = { bar, new Viewbox { Child = player } } };
            app.Run(new Window { Title = "Calmeno Player", Content = root, SizeToContent = SizeToContent.WidthAndHeight });
        }
    }
}
