/*
 * Implements IHtmlEditor by opening an HtmlDialog modally with the given content type and data
 * context, so the call blocks until the dialog closes.
 */
#region Using Directives

using System.Windows.Forms;
using Calmeno.Api;
using Calmeno.Editor.ViewModel;
using Calmeno.Markup;

#endregion

namespace Calmeno.Editor.Controls.Wpf.Html {
	public class ShowHtmlDialog : IHtmlEditor {

		public void ShowHtmlEditor(ContentType contentType, object dataContext) {
			var dialog = new Calmeno.Editor.Controls.Wpf.Html.HtmlDialog { ContentType = contentType, DataContext = dataContext };
			dialog.ShowDialog();
		}
	}
}
