using System;
using System.Runtime.InteropServices;
using mshtml;

namespace Calmeno.Editor
{
    /// <summary>
    /// A handler of a page element's event: the browser calls the object's default member, DispId
    /// 0, which raises the handler with this proxy as the sender.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class HtmlEventProxy
    {
        private readonly string _eventName;
        private readonly EventHandler _handler;
        private IHTMLElement2 _attachedTo;

        private HtmlEventProxy(string eventName, object element, EventHandler handler)
        {
            _eventName = eventName;
            _handler = handler;
            HTMLElement = element;
        }

        /// <summary>
        /// The element whose event this proxy handles.
        /// </summary>
        public object HTMLElement { get; private set; }

        public static HtmlEventProxy Create(string eventName, object element, EventHandler handler)
        {
            var proxy = new HtmlEventProxy(eventName, element, handler);
            proxy._attachedTo = (IHTMLElement2)element;
            proxy._attachedTo.attachEvent(eventName, proxy);
            return proxy;
        }

        [DispId(0)]
        public void Invoke()
        {
            _handler(this, EventArgs.Empty);
        }

        public void Detach()
        {
            if (_attachedTo == null)
            {
                return;
            }

            _attachedTo.detachEvent(_eventName, this);
            _attachedTo = null;
        }
    }
}
