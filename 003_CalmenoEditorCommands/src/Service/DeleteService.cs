/*
 * Asks the services server to delete one service, identified by its ID and Type, and on a
 * confirmed reply removes it from the local service data. Execute builds the XML request and sets
 * the target server before base.Execute. EndResponse then checks the reply, removes the service
 * from its ServiceType's list and refreshes the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Calmeno.Editor.ViewModel.Service;

namespace Calmeno.Editor.Commands.Service
{
    public class DeleteService : ServiceDataRequestResponseCommandBase
    {
        Calmeno.Editor.ViewModel.Service.Service _serv;

        public override void Execute(object parameter)
        {
            _serv = (Calmeno.Editor.ViewModel.Service.Service)parameter;
            StrXmlRequest = String.Format("<?xml version=\"1.0\" ?>" +
                                   "<request>" +
                                        "<version>1.0</version>" +
                                        "<language>{0}</language>" +
                                        "<struct id=\"delete_service\">" +
                                            "<var id=\"id\">{1}</var>" +
                                            "<var id=\"type\">{2}</var>" +
                                        "</struct>" +
                                    "</request>", GetCurrentLanguage(), _serv.ID, _serv.Type);
            RequestServer = ServiceData.ServerServices;
            IsGetCookie = false;
            base.Execute(parameter);
        }

        protected override bool EndResponse(XElement xml)
        {
            if (base.EndResponse(xml))
            {
                // SingleOrDefault returns null when the element is missing and throws when there
                // is more than one, so the reply must hold at most one struct and, inside it, at
                // most one var.
                XElement strucElement = xml.Elements().SingleOrDefault(x => x.Name == "struct");
                if (strucElement != null)
                {
                    // Only the first attribute of each element is checked, by its value and not by
                    // its name.
                    if (strucElement.FirstAttribute.Value == "result")
                    {
                        XElement varElement = strucElement.Elements().SingleOrDefault(x => x.Name == "var");
                        if (varElement != null)
                        {
                            if (varElement.FirstAttribute.Value == "type" && varElement.Value == "OK")
                            {
                                // The service's Type is expected to match an entry in
                                // ServiceTypes; without one, serviceType is null and the Remove
                                // call throws.
                                ServiceType serviceType = ServiceData.ServiceTypes.SingleOrDefault(x => x.Type == _serv.Type);
                                serviceType.Services.Remove(_serv);
                                ServiceData.RefreshServiceData();
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
