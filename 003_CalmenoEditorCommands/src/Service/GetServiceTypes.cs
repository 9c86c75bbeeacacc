/*
 * Fetches the service types in the current language and rebuilds ServiceData.ServiceTypes from the
 * reply. Execute sets the target server and the request XML, then hands off to base.Execute.
 * EndResponse acts only when the base check passes and a list element tagged service_types is
 * found. In that case it clears the old list, builds one ServiceType per struct element and sets
 * ServiceData.IsNeedGetServiceList.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Calmeno.Editor.ViewModel.Service;

namespace Calmeno.Editor.Commands.Service
{
    public class GetServiceTypes : ServiceDataRequestResponseCommandBase
    {
        public override void Execute(object parameter)
        {
            RequestServer = ServiceData.ServerServices;
            StrXmlRequest = "<?xml version=\"1.0\" ?><request><language>" + GetCurrentLanguage() + "</language><version>1.0</version><struct id=\"get_service_types\"></struct></request>";
            IsGetCookie = false;
            base.Execute(parameter);
        }

        protected override bool EndResponse(XElement xml)
        {
            if (base.EndResponse(xml))
            {
                // SingleOrDefault throws if the reply has more than one list element. With none,
                // nodeStruct is null and the reply is rejected without touching ServiceTypes.
                var nodeStruct = xml.Elements().SingleOrDefault(x => x.Name == "list");
                if (nodeStruct != null && nodeStruct.FirstAttribute.Value == "service_types")
                {
                    // Clearing happens only after the reply is recognised, so a rejected reply
                    // leaves the previous list in place.
                    ServiceData.ServiceTypes.Clear();
                    var nodesLocal = nodeStruct.Elements().Where(x => x.Name == "struct");
                    foreach (var x in nodesLocal)
                    {
                        var eServiceType = new ServiceType();
                        var nodeChildren = x.Elements().Where(y => y.Name == "var");
                        foreach (var y in nodeChildren)
                        {

                            // Each var is keyed by its first attribute's value. Unknown keys are
                            // ignored, and a repeated key overwrites the earlier value.
                            switch (y.FirstAttribute.Value)
                            {
                                case "type":
                                    eServiceType.Type = y.Value;
                                    break;
                                case "name":
                                    eServiceType.Name = y.Value;
                                    break;
                                case "name_ru":
                                    eServiceType.Name_Ru = y.Value;
                                    break;
                                case "name_en":
                                    eServiceType.Name_En = y.Value;
                                    break;
                                case "access":
                                    // Any access value other than allowed or forbidden leaves
                                    // Access at whatever a new ServiceType starts with.
                                    if (y.Value == "allowed") eServiceType.Access = AccessTypes.Allowed;
                                    if (y.Value == "forbidden") eServiceType.Access = AccessTypes.Forbidden;
                                    break;
                                case "about":
                                    eServiceType.About = y.Value;
                                    break;
                                case "script":
                                    eServiceType.Script = y.Value;
                                    break;
                                case "creation_notes":
                                    eServiceType.CreationNotes = y.Value;
                                    break;
                                case "editing_notes":
                                    eServiceType.EditingNotes = y.Value;
                                    break;
                            }
                        }

                        ServiceData.ServiceTypes.Add(eServiceType);
                    }

                    // Set only on success, after the whole list has been built.
                    ServiceData.IsNeedGetServiceList = true;

                    return true;
                }
            }
            return false;
        }

    }
}
