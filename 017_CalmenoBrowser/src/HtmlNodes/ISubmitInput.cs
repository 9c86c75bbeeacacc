/*
 * An input that also raises an event when it submits.
 */
using System;

namespace Calmeno.Browser.HtmlNodes
{
	public interface ISubmitInput : IInput
	{
		event EventHandler<EventArgs> Submited;
	}
}
