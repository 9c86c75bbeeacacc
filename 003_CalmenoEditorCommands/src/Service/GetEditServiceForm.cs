/*
 * Asks the server for a service form, either a blank form for creating a service of a given type
 * or the edit form of an existing service. Execute builds a Service object and the XML request
 * from the parameter, and the base class then sends it asynchronously. EndResponse runs on the
 * dispatcher; if the reply has no error, it stores that Service as the current service, attaches
 * the returned XML as its markup and reads its current_url link.
 */
using System.Linq;
using System.Xml.Linq;
using Calmeno.Editor.ViewModel.Service;

namespace Calmeno.Editor.Commands.Service
{
    public class GetEditServiceForm : ServiceDataRequestResponseCommandBase
    {
        private ViewModel.Service.Service _serv;

        public override void Execute(object parameter)
        {
            // A null or empty parameter sends nothing and leaves the request flags as they were.
            if (parameter == null || parameter == "")
                return;

            _serv = new ViewModel.Service.Service();

            // A string is taken as a service type: the new service gets an empty ID, uses the type
            // as its name, and the request goes to the creation endpoint.
            if (parameter is string)
            {
                _serv.ID = "";
                _serv.Type = (string)parameter;
                _serv.Name = _serv.Type;
                StrXmlRequest = "<?xml version=\"1.0\" ?><request><version>1.0</version><language>" + GetCurrentLanguage() + "</language><struct id=\"get_service_form_create\"><var id=\"type\">" + _serv.Type + "</var></struct></request>";
                RequestServer = ServiceData.ServerCreateServiceForms;
            }
            else if (parameter is ViewModel.Service.Service)
            {
                // An existing service is copied field by field into a new object; its ID and type
                // go into the edit request.
                var srv = (ViewModel.Service.Service)parameter;
                _serv.ID = srv.ID;
                _serv.IdDirectory = srv.IdDirectory;
                _serv.Created = srv.Created;
                _serv.Name = srv.Name;
                _serv.Type = srv.Type;
                _serv.Markup = srv.Markup;
                _serv.ParentServiceType = srv.ParentServiceType;
                StrXmlRequest = "<?xml version=\"1.0\" ?><request><version>1.0</version><language>" + GetCurrentLanguage()+ "</language><struct id=\"get_service_form_edit\"><var id=\"id\">" + _serv.ID + "</var><var id=\"type\">" + _serv.Type + "</var></struct></request>";
                RequestServer = ServiceData.ServerEditServiceForm;
            }
            // Response cookies are not copied back into ServiceData for this command.
            IsGetCookie = false;
            base.Execute(parameter);
        }

        protected override bool EndResponse(XElement xml)
        {
            // Only a reply without an error struct replaces the current service.
            if (base.EndResponse(xml))
            {
                ServiceData.CurrentService = _serv;
                ServiceData.CurrentService.Markup = xml;

                // With no struct element the link is left unchanged; with one, a missing
                // current_url var clears it to an empty string.
                var structElement = (from x in xml.Elements()
                         where x.Name == "struct"
                         select x).SingleOrDefault();

                if (structElement != null)
                {
                    var currentUrlVar = (from x in structElement.Elements()
                               where x.Name == "var" && x.FirstAttribute.Value == "current_url"
                               select x).SingleOrDefault();
                    if (currentUrlVar != null)
                        ServiceData.CurrentService.LinkImage = (currentUrlVar.Value);
                    else
                        ServiceData.CurrentService.LinkImage = "";
                }

                return true;
            }
            return false;
        }
    }
}
