/*
 * Requests the list of services from the service server and files each returned service under its
 * matching ServiceType. Execute fills in the request server and the XML body, and EndResponse
 * reads the reply once the base class's own check of it succeeds.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using Calmeno.Editor.ViewModel.Service;

namespace Calmeno.Editor.Commands.Service
{
    public class GetServices : ServiceDataRequestResponseCommandBase
    {
        public override void Execute(object parameter)
        {
            RequestServer = ServiceData.ServerServices;
            // The request carries the current language and asks for the get_services struct. No
            // cookie is requested for it.
            StrXmlRequest = @"<?xml version=""1.0"" ?><request><version>1.0</version><language>" + GetCurrentLanguage() + @"</language><struct id=""get_services""></struct></request>";

            IsGetCookie = false;

           
            base.Execute(parameter);
        }

        protected override bool EndResponse(XElement xml)
        {
            if (base.EndResponse(xml))
            {
                // SingleOrDefault throws if the reply has more than one list element. The list is
                // used only when its first attribute is "services".
                XElement element = xml.Elements().SingleOrDefault(x => x.Name == "list");
                if (element != null)
                    if (element.FirstAttribute.Value == "services")
                    {
                        var serviceStructs = element.Elements().Where(x => x.Name == "struct");
                        foreach (var xElement in serviceStructs)
                        {
                            var service = new Calmeno.Editor.ViewModel.Service.Service();
                            var vars = xElement.Elements().Where(x => x.Name == "var");
                            foreach (var var in vars)
                            {
                                // Each var is matched on its first attribute, and unknown names
                                // are skipped. directory and created are parsed as 64-bit integers
                                // only when non-empty: a created var with text "1500" sets Created
                                // to 1500, while non-numeric text throws.
                                switch (var.FirstAttribute.Value)
                                {
                                    case "id":
                                        service.ID = var.Value;
                                        continue;
                                    case "type":
                                        service.Type = var.Value;
                                        continue;
                                    case "name":
                                        service.Name = var.Value;
                                        continue;
                                    case "directory":
                                        if (var.Value != "" && var.Value != null)
                                            service.IdDirectory = Convert.ToInt64(var.Value);
                                        continue;
                                    case "created":
                                        if (var.Value != "" && var.Value != null)
                                            service.Created = Convert.ToInt64(var.Value);
                                        continue;
                                    default:
                                        continue;
                                }
                            }
                            // A service whose type matches no ServiceType is dropped. Two
                            // ServiceTypes with the same type would make SingleOrDefault throw.
                            ServiceType serviceType =
                                ServiceData.ServiceTypes.SingleOrDefault(x => x.Type == service.Type);
                            if (serviceType != null)
                            {
                                serviceType.Services.Add(service);
                            }

                        }
                        ServiceData.RefreshServiceData();
                        return true;
                    }
            }
            return false;
        }

    }
}
