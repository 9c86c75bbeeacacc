/*
 * Requests the directory list from the directories server with a fixed XML request and asks for no
 * cookie. A reply is accepted only when the base check passes and its list element's first
 * attribute value is "id". No further content of the reply is read.
 */
using System.Linq;
using System.Xml.Linq;

namespace Calmeno.Editor.Commands.Service
{
    public class GetDirectories : ServiceDataRequestResponseCommandBase
    {
        public override void Execute(object parameter)
        {
            RequestServer = ServiceData.ServerDirectories;
            StrXmlRequest = "<?xml version=\"1.0\" ?><request><version>1.0</version><struct id=\"get_directories\"></struct></request>";
            IsGetCookie = false;
            base.Execute(parameter);
        }

        protected override bool EndResponse(XElement xml)
        {
            if (base.EndResponse(xml))
            {
                var nodeStruct = xml.Elements().SingleOrDefault(x => x.Name == "list");
                if (nodeStruct != null && nodeStruct.FirstAttribute.Value == "id")
                {
                    return true;
                }
            }
            return false;
        }

    }
}
