/*
 * Turns a form node into a submitting form. Render hooks the Submited event of every ISubmitInput
 * among its descendants and reads the action and method attributes. When any of those inputs
 * fires, the form gathers every named IInput descendant that has a value into one URL-encoded
 * body. It then raises its own Submited event with the method, the action and that body.
 */
using System;
using System.Linq;
using System.Windows;

namespace Calmeno.Browser.HtmlNodes
{
    public class HtmlForm
        : HtmlNode, IForm
    {
        /// <summary>
        /// These defaults remain when the markup has no action or method attribute.
        /// </summary>
        public HtmlForm()
        {
            Action = string.Empty;
            Method = HttpMethod.Get;
        }

        /// <summary>
        /// The handlers are attached before base.Render, so inputs that submit during or after
        /// rendering reach OnChildSubmited.
        /// </summary>
        public override UIElement Render()
        {
            var inputSubmitInputControls
                = GetInputControls(this).OfType<ISubmitInput>();
            foreach (var inputSubmitInputControl in inputSubmitInputControls)
            {
                inputSubmitInputControl.Submited += OnChildSubmited;
            }

            foreach (var attr in this.Attributes)
            {
                this.ApplyAttribute(attr);
            }

            return base.Render();
        }

        private void OnChildSubmited(object sender, EventArgs e)
        {
            // If nothing subscribes to Submited, nothing is gathered or built.
            if (this.Submited != null)
            {
                // Inputs are collected again at submit time, so current values are read. Inputs
                // whose name is blank after trimming, or that have no value, are skipped. Each
                // pair is encoded separately and joined in tree order, e.g. q=x&n=1.
                var submitData = GetInputControls(this)
                                     .Where(input =>
                                                !string.IsNullOrEmpty(input.Name.Trim())
                                                && input.HasValue)
                                     .Select(input => HttpUtility.UrlEncode(input.Name) + "="
                                                     + HttpUtility.UrlEncode(input.Value));
                var postData = string.Join("&", submitData);
                var eventArgs = new FormSubmitedEventArgs(Method, Action, postData);
                this.Submited(this, eventArgs);
            }
        }

        private static System.Collections.Generic.IEnumerable<IInput> GetInputControls(HtmlNode node)
        {
            return node.GetChildrenRecursive().OfType<IInput>();
        }

        private void ApplyAttribute(HtmlAttribute attr)
        {
            if (attr.Meta == HtmlMetaAttributes.Action)
            {
                Action = attr.Value;
            }

            if (attr.Meta == HtmlMetaAttributes.Method)
            {
                // The method becomes Post only when HttpMethod.Post.IsMatch accepts the value. Any
                // other value falls back to Get.
                Method = HttpMethod.Post.IsMatch(attr.Value) ? HttpMethod.Post : HttpMethod.Get;
            }
        }

        public string Action { get; private set; }

        public HttpMethod Method { get; private set; }

        public event EventHandler<FormSubmitedEventArgs> Submited;
    }
}
