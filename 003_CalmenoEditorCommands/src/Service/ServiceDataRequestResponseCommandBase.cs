/*
 * Base for commands that post an XML request to a server and handle the XML reply. A subclass sets
 * RequestServer, StrXmlRequest and IsGetCookie, then calls Execute. Execute clears ErrorString,
 * marks the request pending and calls BeginRequest. The request stream and response are handled on
 * thread pool and callback threads. The parsed reply reaches EndResponse through the ServiceData
 * dispatcher, which then sets IsRequestCompleted. Exceptions caught along the way also set the
 * completion flag, and most of them put "Service temporarily unavailable" into ErrorString.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Calmeno.Editor.Commands.Service
{
    /// <summary>
    /// Класс для комманд, обеспечивающих работу с сервером, используемых в сервисах Calmeno
    /// </summary>
    public class ServiceDataRequestResponseCommandBase : ServiceDataCommandBase
    {
        /// <summary>
        /// Shared by BeginRequest and the static callbacks, which reach it through the command
        /// instance passed as async state.
        /// </summary>
        private HttpWebRequest _request;

        protected string RequestServer { get; set; }
        protected string StrXmlRequest { get; set; }
        protected bool IsGetCookie { get; set; }

        /// <summary>
        /// Only the ru-RU culture maps to "ru"; every other culture, other Russian cultures
        /// included, gets "en".
        /// </summary>
        protected string GetCurrentLanguage()
        {
            if (ViewModel.CultureChanger.CurrentCulture.Name == "ru-RU")
                return "ru";
            return "en";
        }

        public ServiceDataRequestResponseCommandBase()
        {            
            IsGetCookie = false;
        }

        public override void Execute(object parameter)
        {
            // Reset before sending so observers see the request as pending until a callback or
            // catch marks it done.
            ServiceData.IsRequestCompleted = false;
            ServiceData.ErrorString = "";
            BeginRequest();
            base.Execute(parameter);
        }

        protected void BeginRequest()
        {
            try
            {
                // This only builds the request; nothing goes out until the work item opens the
                // request stream, so these catches cover setup errors only.
                _request = (HttpWebRequest)WebRequest.Create(RequestServer);
                _request.Method = "POST";
                _request.ContentType = "application/xml";
                // The ServiceData cookie container is attached, so cookies already held there go
                // with the request.
                _request.CookieContainer = ServiceData.Cookie;
                // The command itself is the work item state, which ProcessGetRequest casts back.
                ThreadPool.QueueUserWorkItem(ProcessGetRequest, this);

            }

            catch (ProtocolViolationException ex) // планируется получение данной ошибки при неправильном задании запроса
            {
                Console.WriteLine("ProtocolViolationException is :" + ex.Message);
                ServiceData.ErrorString = "Service temporarily unavailable";
                ServiceData.IsRequestCompleted = true;
            }

            catch (InvalidOperationException ex) // планируется получение данной ошибки при неправильном задании запроса
            {
                Console.WriteLine("InvalidOperationException is :" + ex.Message);
                ServiceData.ErrorString = "Service temporarily unavailable";
                ServiceData.IsRequestCompleted = true;
            }

            catch (UriFormatException ex) // планируется получение данной ошибки при неправильном задании запроса
            {
                Console.WriteLine("UriFormatExceptionException is :" + ex.Message);
                ServiceData.ErrorString = "Service temporarily unavailable";
                ServiceData.IsRequestCompleted = true;
            }

            catch (Exception ex) // на случай  несуществующих исключений
            {
                // Any other setup failure is reported the same way, without a console line.
                ServiceData.ErrorString = "Service temporarily unavailable";
                ServiceData.IsRequestCompleted = true;
            }
        }

        /// <summary>
        /// Runs on a thread pool thread; if starting the request stream fails, the error text is
        /// set and completion is marshalled to the dispatcher.
        /// </summary>
        public static void ProcessGetRequest(object cmd)
        {
            try
            {
                ((ServiceDataRequestResponseCommandBase)cmd)._request.BeginGetRequestStream(ReadCallback, cmd);
            }
            catch
            {
                var c = (ServiceDataRequestResponseCommandBase)cmd;
                c.ServiceData.ErrorString = "Service temporarily unavailable";
                c.SetRequestCompleted();
            }
        }

        /// <summary>
        /// Writes the XML body, then starts reading the response; any exception becomes an error
        /// string here.
        /// </summary>
        private static void ReadCallback(IAsyncResult ar)
        {
            var cmd = (ServiceDataRequestResponseCommandBase)ar.AsyncState;
            try
            {
                var postStream = cmd._request.EndGetRequestStream(ar);
                if (postStream != null)
                {
                    // The body is the UTF-8 encoding of StrXmlRequest, written in one call.
                    byte[] byteArray = System.Text.Encoding.GetEncoding("utf-8").GetBytes(cmd.StrXmlRequest);
                    postStream.Write(byteArray, 0, byteArray.Length);
                    postStream.Close();
                }
                // The response is requested only after the body is written and the stream closed.
                cmd._request.BeginGetResponse(EndGetResponseCallback, cmd);
            }
            catch (WebException e)
            {
                cmd.ServiceData.ErrorString = "Service temporarily unavailable";
                cmd.SetRequestCompleted();
                Console.WriteLine("ApplicationException is :" + e.Message);
            }
            catch (Exception e)
            {
                cmd.ServiceData.ErrorString = "Service temporarily unavailable";
                cmd.SetRequestCompleted();
                Console.WriteLine("Exception is :" + e.Message);
            }
        }

        private static void EndGetResponseCallback(IAsyncResult ar)
        {
            var cmd = (ServiceDataRequestResponseCommandBase)ar.AsyncState;
            try
            {
                var response = cmd._request.EndGetResponse(ar);
                var responseStream = response.GetResponseStream();
                // Only commands that set IsGetCookie store the request's cookie container back
                // into ServiceData.
                if (cmd.IsGetCookie) cmd.ServiceData.Cookie = cmd._request.CookieContainer; // get response cookies
                var readStream = new System.IO.StreamReader(responseStream); // для чтения страницы responseStream
                var strXmlResponse = readStream.ReadToEnd();
                readStream.Close();
                response.Close();
                // A reply that is not well-formed XML throws here and ends in the catch below.
                var responseXml = XElement.Parse(strXmlResponse);

                // EndResponse runs on the dispatcher thread, and the completion flag is set after
                // it whatever it returns.
                cmd.ServiceData.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    cmd.EndResponse(responseXml);
                    cmd.ServiceData.IsRequestCompleted = true;
                }));
            }
            catch (Exception ex)
            {
                // Only the completion flag is set here; ErrorString keeps the value Execute gave
                // it.
                cmd.SetRequestCompleted();
                Console.WriteLine("Error getting response.");
            }
        }

        /// <summary>
        /// Returns false only when the reply's struct holds a var whose first attribute is "type"
        /// and whose text is "Error", and then copies the "message" var's text into ErrorString.
        /// For example, type Error with message Denied returns false and sets ErrorString to
        /// "Denied". A reply without a struct counts as success.
        /// </summary>
        protected virtual bool EndResponse(XElement xml)
        {
            var structElement = (from x in xml.Elements()
                     where x.Name == "struct"
                     select x).SingleOrDefault();

            if (structElement != null)
            {
                var errorVar = (from x in structElement.Elements()
                         where x.Name == "var" && x.FirstAttribute.Value == "type" && x.Value == "Error"
                         select x).SingleOrDefault();

                if (errorVar != null)
                {
                    var messageVar = (from x in structElement.Elements()
                               where x.Name == "var" && x.FirstAttribute.Value == "message"
                               select x).SingleOrDefault();

                    ServiceData.ErrorString = messageVar.Value;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Marshals the flag onto the dispatcher, so it changes on the same thread as in the
        /// success path.
        /// </summary>
        protected void SetRequestCompleted()
        {
            ServiceData.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                ServiceData.IsRequestCompleted = true;
            }));
        }
    }
}
