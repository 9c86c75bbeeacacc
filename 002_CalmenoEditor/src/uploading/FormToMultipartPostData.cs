/*
 * Builds a multipart/form-data body from an HTML form shown in a WPF WebBrowser and has the
 * browser navigate to the form's action with that body. Callers queue overrides with AddValue and
 * AddFile and then call Submit. Submit gathers the form's named non-file inputs, leaving out any
 * name that was overridden, then appends the queued values and then the queued files through
 * MultiPartForm. It records the body size in a static field before navigating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Controls;
using Calmeno.Editor.ServerInteraction;
using mshtml;

namespace Calmeno.Editor
{
    /// <summary>
    /// Posts a page's form through the browser as multipart/form-data: the form's own input fields,
    /// with the values and files added here in place of those of the same name.
    /// </summary>
    public class FormToMultipartPostData
    {
        /// <summary>
        /// The size of the last body posted; the upload window paces its polling by it.
        /// </summary>
        public static long LastSendBytesCount;

        private readonly WebBrowser _browser;
        private readonly HTMLFormElement _form;
        /// <summary>
        /// Keyed by field name, so adding the same name again replaces the earlier entry and each
        /// name is posted once from here.
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _files = new Dictionary<string, string>();

        public FormToMultipartPostData(WebBrowser browser, HTMLFormElement form)
        {
            _browser = browser;
            _form = form;
        }

        public void AddValue(string name, string value)
        {
            _values[name] = value;
        }

        public void AddFile(string name, string path)
        {
            _files[name] = path;
        }

        public void Submit()
        {
            // A relative action attribute is resolved against the page the browser currently
            // shows; an absolute one is used as it stands.
            var action = new Uri(_browser.Source, (string)_form.getAttribute("action"));
            // Submit never sends this request itself; its ContentType is read at the end as the
            // header for the body the browser posts.
            var request = (HttpWebRequest)WebRequest.Create(action);
            var form = new MultiPartForm(request);

            foreach (var element in _form.all)
            {
                var input = element as HTMLInputElement;
                var name = input == null ? null : input.getAttribute("name") as string;
                // Unnamed inputs, inputs whose name was given to AddValue or AddFile, and file
                // inputs are left out, so file parts come only from AddFile.
                if (string.IsNullOrEmpty(name) || _values.ContainsKey(name) || _files.ContainsKey(name)
                    || "file".Equals(input.getAttribute("type") as string, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                form.AddData(name, input.value);
            }
            foreach (var value in _values)
            {
                form.AddData(value.Key, value.Value);
            }
            foreach (var file in _files)
            {
                form.AddFile(file.Key, file.Value);
            }

            byte[] body;
            using (var stream = new MemoryStream())
            {
                form.WriteForm(stream);
                body = stream.ToArray();
            }
            // Set before Navigate, so anything that starts with the navigation already sees this
            // body's size.
            LastSendBytesCount = body.Length;
            // The header string ends with a line break, which is how headers passed to the
            // browser's Navigate are separated.
            _browser.Navigate(action, null, body, "Content-Type: " + request.ContentType + Environment.NewLine);
        }
    }
}
