/*
 * Shows HTML content or a URL in a grid, either as one fixed piece or as a timed set of entries
 * parsed from markup, each entry tied to a frame range of the player's video. SetContentSubtitles
 * builds the map from range to browser and hooks the player's frame changes, and each frame change
 * puts the first entry whose range holds the current frame in the grid. A wait indicator follows
 * the shown browser's StartWait and FinishWait events and its loaded state. Player must be set
 * before SetContentSubtitles runs, since that method subscribes to it and reads its video
 * duration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Calmeno.Api;
using Calmeno.Browser;
using Calmeno.Editor.ViewModel;
using Calmeno.Utilities;

namespace Calmeno.Player
{
    public partial class InteractiveBrowser : UserControl
    {
        public InteractivePlayer Player { get; set; }

        public InteractiveBrowser()
        {
            InitializeComponent();
        }

        Dictionary<Range<uint>, HtmlTextBlock> _browsers;
        HtmlTextBlock _currentBrowser;
        private bool _isSubtitles=false;

        public void SetContentSubtitles(string subtitles)
        {   
            // Subscribes only on the first call, so calling again does not attach a second
            // handler.
            if (!_isSubtitles)
            {
                this.Player.CurrentFrameChanged += new EventHandler(Player_CurrentFrameChanged);
            }
            _isSubtitles = true;

            try
            {
                // A new map replaces the old one; UpdateCurrentBrowser later removes the old shown
                // browser, because it is no longer among the map's values.
                _browsers = new Dictionary<Range<uint>, HtmlTextBlock>();

                XElement root = XElement.Parse(HtmlTextBlock.GetValidXhtml(subtitles));

                IEnumerable<XElement> entries = root.Elements();

                HtmlTextBlock browser = null;
                foreach (XElement entry in entries)
                {
                    browser = null;
                    IEnumerable<XElement> parts = entry.Elements();

                    // A url child takes precedence over an html child; an entry with neither gets
                    // no browser.
                    XElement url = parts.FirstOrDefault(xe => xe.Name.LocalName == "url");
                    if (url != null)
                    {
                        browser = CreateBrowser();
                        browser.SetContentUrl(url.Value);
                    }
                    else
                    {
                        XElement html = parts.FirstOrDefault(xe => xe.Name.LocalName == "html");
                        if (html != null)
                        {
                            // The markup includes the html element itself, not only its children.
                            string markup = html.ToString();

                            browser = CreateBrowser();
                            browser.SetContentHtml(markup);
                        }
                    }

                    if (browser != null)
                    {
                        uint start = 0;
                        // The default end is the first video's length in frames. The empty catches
                        // keep a default when an attribute is missing or unparsable, so
                        // start="100" with no end on a 500-frame video gives 100..500.
                        uint end = (uint)this.Player.CurrentAvs.Videos[0].DurationFrames;

                        try{ start = uint.Parse(entry.Attribute(XName.Get("start")).Value, CultureInfo.InvariantCulture); }catch{}
                        try{ end = uint.Parse(entry.Attribute(XName.Get("end")).Value, CultureInfo.InvariantCulture); }catch{}

                        // An exception here or anywhere in the loop jumps to the outer catch,
                        // which skips UpdateCurrentBrowser but keeps the entries added so far.
                        _browsers.Add(new Range<uint>(start, end), browser);
                    }
                }
                UpdateCurrentBrowser();
            }
            catch (Exception)
            {

            }
        }

        private void Player_CurrentFrameChanged(object sender, EventArgs e)
        {
            UpdateCurrentBrowser();
        }

        private void UpdateCurrentBrowser()
        {
            // Both bounds are inclusive, and with overlapping ranges the first match in
            // enumeration order wins. With no match, the default pair's null Value clears the
            // display.
            HtmlTextBlock b = _browsers.FirstOrDefault(
                (KeyValuePair<Range<uint>, HtmlTextBlock> kvp) =>
                {
                    return kvp.Key.Start <= Player.CurrentFrame && kvp.Key.End >= Player.CurrentFrame;
                }).Value;

            if (_currentBrowser != b)
            {
                if (_currentBrowser != null)
                {
                    GridBrowsersLayout.Children.Remove(_currentBrowser);
                    // Unhooks the handlers so a hidden browser can no longer toggle the indicator.
                    _currentBrowser.StartWait -= Browser_StartWait;
                    _currentBrowser.FinishWait -= Browser_FinishWait;
                }

                _currentBrowser = b;
                if (_currentBrowser != null)
                {
                    _currentBrowser.StartWait += Browser_StartWait;
                    _currentBrowser.FinishWait += Browser_FinishWait;
                    GridBrowsersLayout.Children.Add(_currentBrowser);
                }
            }

            // Checked on every call, because a browser can finish loading while hidden and then
            // raise no FinishWait once shown.
            if (_currentBrowser != null && !_currentBrowser.IsContentLoaded)
                WaitIndicatorMain.Visibility = Visibility.Visible;
            else
                WaitIndicatorMain.Visibility = Visibility.Collapsed;

        }

        public void SetContentHtml(string html)
        {
            HtmlTextBlock b = CreateBrowser();
            b.StartWait += Browser_StartWait;
            b.FinishWait += Browser_FinishWait;

            b.SetContentHtml(html);

            // Each call adds another browser to the grid without removing earlier ones.
            GridBrowsersLayout.Children.Add(b);
        }

        public void SetContentUrl(string url)
        {
            HtmlTextBlock b = CreateBrowser();
            b.StartWait += Browser_StartWait;
            b.FinishWait += Browser_FinishWait;

            b.SetContentUrl(url);

            GridBrowsersLayout.Children.Add(b);
        }

        void Browser_StartWait(object sender, EventArgs e)
        {
            WaitIndicatorMain.Visibility = Visibility.Visible;
        }

        void Browser_FinishWait(object sender, EventArgs e)
        {
            WaitIndicatorMain.Visibility = Visibility.Collapsed;
        }

        private HtmlTextBlock CreateBrowser()
        {
            HtmlTextBlock b = new HtmlTextBlock();
            // Without a Player the browser is created with no player or statistics reference.
            if (this.Player != null)
            {
                b.Player = Player._iPlayer;
                b.StatisticsManager = Player.StatisticsManager;
            }

            return b;
        }
    }
}
