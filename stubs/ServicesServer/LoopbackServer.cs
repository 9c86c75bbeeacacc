// Part of the stand-ins in stubs/ (ServicesServer, and WebSite, which compiles this file too): an
// HttpListener on a chosen prefix (a loopback one such as http://127.0.0.1:PORT/) that a test or a console
// entry starts and stops in-process, answering the requests one at a time on a background thread.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace Calmeno.Stubs
{
    public abstract class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        protected LoopbackServer(string prefix)
        {
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true };
            _thread.Start();
        }

        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
            if (_thread != null)
            {
                _thread.Join();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Writes the whole answer and closes the response.
        /// </summary>
        protected abstract void Answer(HttpListenerRequest request, HttpListenerResponse response);

        /// <summary>
        /// Answers with the text in UTF-8 and closes the response.
        /// </summary>
        protected static void Write(HttpListenerResponse response, string contentType, string text)
        {
            Write(response, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Answers with the bytes and closes the response.
        /// </summary>
        protected static void Write(HttpListenerResponse response, string contentType, byte[] bytes)
        {
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // Stop() ends the wait with an exception.
                    return;
                }
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    context.Response.Abort();
                }
            }
        }
    }
}
