/*
 * Contract for a form: its action, HTTP method and submission event.
 */
using System;
using Calmeno.Browser.HtmlNodes;

namespace Calmeno.Browser
{
    public interface IForm
    {
        string Action { get; }
        HttpMethod Method { get; }

        event EventHandler<FormSubmitedEventArgs> Submited;
    }
}
