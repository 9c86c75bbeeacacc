/*
 * Carries the HTTP method, action target and encoded form data of a submitted form to event
 * handlers; all three are set once in the constructor.
 */
using System;

namespace Calmeno.Browser
{
    public class FormSubmitedEventArgs : EventArgs
    {
        public string FormData { get; private set; }
        public HttpMethod Method { get; private set; }
        public string Action { get; private set; }

        public FormSubmitedEventArgs(HttpMethod method, string action, string formData)
        {
            Action = action;
            FormData = formData;
            Method = method;
        }
    }
}
