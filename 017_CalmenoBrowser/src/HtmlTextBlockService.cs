/*
 * An HtmlTextBlock whose ContentMarkup dependency property renders each new value through
 * UpdateControlContentMarkup, so markup can come from bindings or styles. Its static
 * AddControlInfo is how node renderers register named controls in the shared
 * HtmlTextBlock.ListControls.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Browser
{
    public class HtmlTextBlockService : HtmlTextBlock
    {       
        public static DependencyProperty ContentMarkupProperty
            = DependencyProperty.Register("ContentMarkup", typeof(string), typeof(HtmlTextBlockService),
                new PropertyMetadata(null, ContentMarkupPropertyChanged));

        public string ContentMarkup
        {
            get { return (string)GetValue(ContentMarkupProperty); }
            set { SetValue(ContentMarkupProperty, value); }
        }

        private double width;

        private static void ContentMarkupPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (HtmlTextBlockService)d;
            // Setting null clears the view: Regex.Replace throws inside ParseHtml's try, the empty
            // page has no markup element, and nothing is added.
            control.UpdateControlContentMarkup((string)e.NewValue);
        }

        public static void AddControlInfo(ControlInfo controlInfo)
        {
            // Skipped without notice when the list is null; otherwise entries build up until the
            // next render clears it.
            if (HtmlTextBlock.ListControls != null)
            {
                HtmlTextBlock.ListControls.Add(controlInfo);
            }
        }

        private void AlignText(UIElement uiElement)
        {
            if (uiElement is Panel)
                foreach (var e in ((Panel)uiElement).Children)
                {
                    if (e is TextBlock)
                    {
                        ((TextBlock)e).Width = 100;
                    }
                    AlignText((UIElement)e);
                }
        }


    }
}
