/*
 * A control that fetches or receives HTML, cleans it into XML, builds an HtmlNode tree with
 * HtmlParser and shows the rendered element in root. A load goes from SetContentUrl or a followed
 * link or form, through PerformGet or PerformPost, an async WebClient call and
 * ProcessRequestResult, to UpdateControlContent. That last step subscribes to the Submited events
 * of the new page's forms and hyperlinks, so later clicks come back into the same path. StartWait
 * and FinishWait bracket each request, and IsContentLoaded follows them. ListControls is static
 * and shared by every instance; node renderers fill it while a page renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows;
using System.Xml.Linq;
using Calmeno.Api;
using Calmeno.Browser.HtmlNodes;


namespace Calmeno.Browser
{
    public partial class HtmlTextBlock : UserControl
    {
        internal const string ContentTypeHeader = "Content-Type";
        internal const string PostContentType = "application/x-www-form-urlencoded";
	    /// <summary>
	    /// Href links whose target is empty or equals this value, in any case, load in this
	    /// control; any other target does nothing here.
	    /// </summary>
	    internal const string FormProcessTarget = "_self";

        private IEnumerable<IForm> _forms;
        private IEnumerable<Hyperlink> _links;
		/// <summary>
		/// Static, so all instances share one list: each new instance replaces it, and a render in
		/// any instance clears it.
		/// </summary>
		private static List<ControlInfo> _listControls;

        public static List<ControlInfo> ListControls
        {
            get { return _listControls; }
            set { _listControls = value; }
        }

        public IPlayer Player { get; set; }

        public Calmeno.Api.IStatisticsManager StatisticsManager { get; set; }

        public event EventHandler StartWait;
        public event EventHandler FinishWait;

        /// <summary>
        /// Set only on a successful request; SetContentHtml leaves it unchanged, so relative links
        /// keep resolving against the last fetched page.
        /// </summary>
        private string Url { get; set; }

        public string ContentValue { get; private set; }

        public ContentType ContentType { get; private set; }

        public bool IsContentLoaded { get; private set; }

        public HtmlTextBlock()
        {
            // Required to initialize variables
            InitializeComponent();
            // This only sets IsContentLoaded to true, because no FinishWait handler can be
            // attached before construction finishes.
            HideWaitIndicator();
			_listControls = new List<ControlInfo>();
        }

        public void SetContentUrl(string url)
        {
            // ContentValue records the requested url at once, and a successful load overwrites it
            // with the resolved address. A relative or malformed url makes new Uri throw here.
            ContentValue = url;
            ContentType = ContentType.Url;
            PerformGet(new Uri(url));
        }

        public void SetContentHtml(string html)
        {
            ContentValue = html;
            ContentType = ContentType.Html;
            // Rendering happens synchronously, so FinishWait is raised right away without a
            // StartWait before it.
            UpdateControlContent(html);
            HideWaitIndicator();
        }

        public void ClearContent()
        {
            ContentValue = string.Empty;
            ContentType = ContentType.Html;
            // Unlike a render, this leaves ListControls and the previous page's Submited
            // subscriptions as they are.
            root.Children.Clear();
        }

        private void UpdateControlContent(string html)
        {
            root.Children.Clear();
			// Cleared before rendering because node renderers append to this list during
			// rootNode.Render.
			ListControls.Clear();

            // ParseHtml does not throw; on bad markup it gives an empty html/body page. The first
            // body element at any depth is used, and without one the control stays empty.
            var xDoc = ParseHtml(html);
            var bodyTag = xDoc.Descendants().FirstOrDefault(x => x.Tag() == "body");
            if (bodyTag == null)
            {
                return;
            }

            var parser = new HtmlParser(bodyTag);
            var rootNode = parser.GetRootNode();
            var uiRoot = rootNode.Render();
            if (uiRoot == null)
            {
                return;
            }

            // Forms and links are wired only after a render that returned an element; an early
            // return keeps the previous page's subscriptions.
            ProcessForms(rootNode);
            ProcessLinks(rootNode);

            this.root.Children.Add(uiRoot);
        }

        /// <summary>
        /// Same pipeline as UpdateControlContent, but it renders a markup element and leaves form
        /// and link subscriptions untouched.
        /// </summary>
        public void UpdateControlContentMarkup(string html)
        {
            root.Children.Clear();
            ListControls.Clear();

            var xDoc = ParseHtml(html);
            // Elements() searches only the direct children of the parsed root, unlike the
            // Descendants() search for body.
            var markup = xDoc.Elements().FirstOrDefault(x => x.Tag() == "markup");
            if (markup == null)
            {
                return;
            }

            var parser = new HtmlParser(markup);
            var rootNode = parser.GetRootNode();
            var uiRoot = rootNode.Render();
            if (uiRoot == null)
            {
                return;
            }

            this.root.Children.Add(uiRoot);
        }

        private void ProcessLinks(HtmlNode node)
        {
            // Handlers are first removed from the previous page's links, so the old nodes stop
            // calling into this control.
            if (_links != null)
            {
                foreach (Hyperlink link in _links)
                {
                    link.Submited -= LinkSubmited;
                }
            }

            // Materialized, so the next call unsubscribes exactly these objects.
            _links = node.GetChildrenRecursive().OfType<Hyperlink>().ToList();
            foreach (Hyperlink link in _links)
            {
                link.Submited += LinkSubmited;
            }
        }

        private void ProcessForms(HtmlNode node)
        {
            if (_forms != null)
            {
                foreach (IForm form in _forms)
                {
                    form.Submited -= FormSubmited;
                }
            }

            // Kept as a list for the same reason as _links: the next call must unsubscribe the
            // same form objects.
            _forms = node.GetChildrenRecursive(n => !(n is IForm)).OfType<IForm>().ToList();
            foreach (var form in _forms)
            {
                form.Submited += FormSubmited;
            }
        }

        private void LinkSubmited(object sender, FormSubmitedEventArgs args)
        {
            if (StatisticsManager != null)
            {
                // Reported before navigating, as for example ObjectType=Href&ObjectURL=page.html;
                // the action is not URL-encoded.
                string message = "ObjectType=Href";
                message += "&ObjectURL=" + args.Action;
                StatisticsManager.Send(message);
            }
            Hyperlink link = (Hyperlink)sender;
            switch (link.Type.Value)
            {
                case HyperlinkType.Href:
                    if (string.IsNullOrEmpty(link.Target.Value) || link.Target.Value.ToLower() == FormProcessTarget)
                    {
                        PerformGet(GetFullUri(args.Action));
                    }
                    break;
                case HyperlinkType.Frame:
                    if (Player != null)
                    {
                        uint number = 0;
                        // "data::frame=12" is lowercased and stripped to "12", which goes to frame
                        // 12; a remainder that is not a uint, such as "-1", is ignored.
                        if (uint.TryParse(args.Action.ToLower().Replace("data::frame=", string.Empty), out number))
                        {
                            Player.GoToFrame(number);
                        }
                    }
                    break;
                case HyperlinkType.ActiveObject:
                    if (Player != null)
                    {
                        uint objectId = 0;
                        // "data::id=7" gives object 7; a remainder that is not numeric is skipped
                        // without notice.
                        if (uint.TryParse(args.Action.ToLower().Replace("data::id=", string.Empty), out objectId))
                        {
                            Player.PerformActiveObjectClick(objectId);
                        }
                    }
                    break;
                case HyperlinkType.Avs:
                    if (Player != null)
                    {
                        // Everything except "data::" is passed on in lowercase, so "data::FadeIn"
                        // becomes "fadein".
                        string transition = args.Action.ToLower().Replace("data::", string.Empty);
                        Player.PerformAvsTransition(transition);
                        break;
                    }
                    break;
            }
        }

        private void FormSubmited(object sender, FormSubmitedEventArgs args)
        {
            if (StatisticsManager != null)
            {
                string message = "ObjectType=Href";
                // Form submissions reuse ObjectType=Href and put "FORM " before the action.
                message += "&ObjectURL=FORM " + args.Action;
                StatisticsManager.Send(message);
            }
            bool isPostRequest = args.Method == HttpMethod.Post;
            // POST sends FormData as the body to the action unchanged. GET puts FormData in place
            // of the action's query string.
            string actualUri = isPostRequest ? args.Action : BuildGetUri(args.Action, args.FormData);
            // Resolved only after the query is built, so relative actions work for both methods.
            Uri fullUri = GetFullUri(actualUri);

            if (isPostRequest)
                PerformPost(fullUri, args.FormData);
            else
                PerformGet(fullUri);
        }

        private void PerformGet(Uri uri)
        {
            ShowWaitIndicator();
            // Each request gets a new WebClient that decodes replies as UTF-8. Earlier requests
            // are not cancelled, so whichever completes last is shown.
            var webClient = new WebClient();
            webClient.Encoding = Encoding.UTF8;
            webClient.DownloadStringCompleted += (s, e) => {
                // e.Result is read through a delegate because it throws when a request failed or
                // was cancelled; ProcessRequestResult calls it only after checking both.
                ProcessRequestResult(e, () => e.Result, uri);
            };
            webClient.DownloadStringAsync(uri);
        }

        private void PerformPost(Uri uri, string formData)
        {
            ShowWaitIndicator();
            var webClient = new WebClient();
            webClient.Encoding = Encoding.UTF8;
            webClient.UploadStringCompleted += (s, e) => {
                 ProcessRequestResult(e, () => e.Result, uri);
            };
            // The urlencoded content type tells the server to read formData as form fields.
            webClient.Headers[ContentTypeHeader] = PostContentType;
            webClient.UploadStringAsync(uri, HttpMethod.Post.Name, formData);
        }

        private void ProcessRequestResult(System.ComponentModel.AsyncCompletedEventArgs e, Func<string> getResult, Uri fullUri)
        {
            // Only a successful load updates Url, so after a failure relative links still resolve
            // against the last good page.
            if (!e.Cancelled && e.Error == null)
            {
                Url = fullUri.ToString();
                ContentValue = Url;
                ContentType = ContentType.Url;
                UpdateControlContent(getResult());
            }
            else
            {
                // On failure an empty html/body page clears the view.
                UpdateControlContent(GetEmptyPage().ToString());
            }
            // Raised in both branches, pairing with the ShowWaitIndicator that started the
            // request.
            HideWaitIndicator();
        }

        private Uri GetFullUri(string relativeUri)
        {
            // Resolved against the page shown; with no page loaded yet only absolute addresses work.
            return Url == null ? new Uri(relativeUri) : new Uri(new Uri(Url), relativeUri);
        }

        private string BuildGetUri(string actionUri, string formData)
        {
            // Any existing query, and whatever follows it, is dropped: "find?a=1#top" with "q=2"
            // gives "find?q=2". An action without '?' just gets "?" and formData appended, even
            // when formData is empty.
            int paramStartIndex = actionUri.IndexOf("?");
            string baseAddress = paramStartIndex >= 0 ? actionUri.Substring(0, paramStartIndex) : actionUri;
            return baseAddress + "?" + formData;
        }

        private XElement ParseHtml(string html)
        {
            try
            {
                // Any failure in cleanup or parsing, such as an unclosed <br>, returns an empty
                // page instead of throwing.
                string validXhtml = GetValidXhtml(html);
                return XElement.Parse(validXhtml);
            }
            catch (Exception)
            {
                return GetEmptyPage();
            }
        }

        private void ShowWaitIndicator()
        {
            IsContentLoaded = false;
            if (StartWait != null)
            {
                StartWait(this, EventArgs.Empty);
            }
        }

        private void HideWaitIndicator()
        {
            IsContentLoaded = true ;
            if (FinishWait != null)
            {
                FinishWait(this, EventArgs.Empty);
            }
        }

        private static XElement GetEmptyPage()
        {
            // A new element on each call, with a body so UpdateControlContent finds one.
            return new XElement("html", new XElement("body"));
        }

        public static string GetValidXhtml(string html)
        {
            // Removes the declaration up to the next '<', along with the whitespace that follows
            // it; the match is case-sensitive, so "<!doctype" is left in place.
            var docTypeRegex = new Regex(@"<!DOCTYPE[^<]*");
            var htmlWithoutDocType = docTypeRegex.Replace(html, string.Empty);
            // A bare '&' is escaped unless it already starts one of the XML entities or a decimal
            // character reference; hex references like "&#x41;" are escaped too.
            var bareAmpersandRegex = new Regex(@"(\&)(?!((amp|lt|gt|quot|apos|#(\d+));))");
            // "a & b &amp; c" becomes "a &amp; b &amp; c", and "&nbsp;" becomes "&amp;nbsp;",
            // which then shows as literal text.
            return bareAmpersandRegex.Replace(htmlWithoutDocType, m => m.Value == "&" ? "&amp;" : m.Value);
        }
    }
}
