/*
 * Sends a request to create the current service when its ID is empty, or to edit it otherwise. The
 * request body is an XML string: escaped type, name and directory (plus the ID when editing),
 * followed by the var and list elements from the service's own markup struct. When the base
 * command reports success, EndResponse either stores the server-assigned ID and adds the service
 * to its type's list, or copies the edited name, markup and directory onto the matching listed
 * service. Service data is then refreshed.
 */
namespace Calmeno.Editor.Commands.Service
{
  using System;
  using System.Linq;  
  using System.Security;
  using System.Text;
  using System.Windows;
  using System.Xml.Linq;

  using Calmeno.Editor.ViewModel.Service;

  public class EditService: ServiceDataRequestResponseCommandBase
  {
    private static string EscapeXml(object value)
    {
      // Convert.ToString turns null into an empty string. SecurityElement.Escape replaces <, >, &,
      // quote and apostrophe with XML entities.
      return SecurityElement.Escape(Convert.ToString(value));
    }

    #region Command Execution
    public override void Execute(object parameter)
    {
      Service currentService = ServiceData.CurrentService;
      var sb = new StringBuilder();
      // An empty ID marks a service the server has not created yet, so the create request is used
      // and no id var is sent.
      if (currentService.ID == "")
      {
        RequestServer = ServiceData.ServerCreateService;
        
        // Type, name and directory are XML-escaped before they are appended to the request.
        sb.Append("<?xml version=\"1.0\" ?><request><version>1.0</version><language>");
        sb.Append(GetCurrentLanguage());
        sb.Append("</language><struct id=\"create_service\"><var id=\"type\">");
        sb.Append(EscapeXml(currentService.Type));
        sb.Append("</var><var id=\"name\">");
        sb.Append(EscapeXml(currentService.Name));
        sb.Append("</var><var id=\"directory\">");
        sb.Append(EscapeXml(currentService.IdDirectory));
        sb.Append("</var>");
      }
      else
      {
        RequestServer = ServiceData.ServerEditService;  

        sb.Append("<?xml version=\"1.0\" ?><request><version>1.0</version><language>");
        sb.Append(GetCurrentLanguage());
        sb.Append("</language><struct id=\"edit_service\"><var id=\"id\">");
        sb.Append(EscapeXml(currentService.ID));
        sb.Append("</var><var id=\"type\">");
        sb.Append(EscapeXml(currentService.Type));
        sb.Append("</var><var id=\"name\">");
        sb.Append(EscapeXml(currentService.Name));
        sb.Append("</var><var id=\"directory\">");
        sb.Append(EscapeXml(currentService.IdDirectory));
        sb.Append("</var>");
      }

      var currentServiceMarkup = currentService.Markup;
      // SingleOrDefault throws if the markup has more than one struct child. With no struct child,
      // only the fixed vars are sent.
      XElement struct1 = currentServiceMarkup.Elements().SingleOrDefault(x => x.Name == "struct");
      
      if (struct1 != null)
      {
        var varElements = struct1.Elements().Where(x => x.Name == "var");
      
        foreach (var varElement in varElements)
        {
          // ToString writes each element with its children as XML markup, so these values are not
          // escaped again. All vars come before all lists, whatever their order in the markup.
          sb.Append(varElement.ToString());
        }
      
        var listElements = struct1.Elements().Where(x => x.Name == "list");
      
        foreach (var listElement in listElements)
        {
          sb.Append(listElement.ToString());
        }
      }
      // Closes the struct and request opened in either branch above.
      sb.Append("</struct></request>");
      
      StrXmlRequest=sb.ToString();
      IsGetCookie = false;
      base.Execute(parameter);
    }
    #endregion

    #region EndResponse part
    protected override bool EndResponse(XElement xml)
    {
      if (base.EndResponse(xml))
      {
        var serviceType = ServiceData.ServiceTypes.SingleOrDefault(x => x.Type ==ServiceData.CurrentService.Type);
        if (ServiceData.CurrentService.ID == "")
        {
          // A create reply is expected to carry a var whose first attribute has the value "id";
          // that var's text becomes the new ID.
          var currentElement = xml.Elements().SingleOrDefault(x => x.Name == "var");   
          if (currentElement != null && currentElement.FirstAttribute.Value == "id")
          {
            ServiceData.CurrentService.ID = currentElement.Value;
            if (serviceType != null)
            {
              // The service is listed under its type only when a matching type exists.
              serviceType.Services.Add(ServiceData.CurrentService);
            }
          }
        }
        else
        {          
          var currentElement = xml.Elements().SingleOrDefault(x => x.Name == "struct");
          // An edit counts as successful only with a result struct holding a var whose first
          // attribute is "type" and whose text is "OK".
          if (currentElement != null && currentElement.FirstAttribute.Value == "result")
          {
            var el = currentElement.Elements().SingleOrDefault(x => x.Name == "var");
            if (el != null && el.FirstAttribute.Value == "type" && el.Value == "OK")
            {
              // Assumes a matching type entry exists and already lists a service with this ID;
              // otherwise serviceType or SelectedItem is null here.
              serviceType.Services.SelectedItem = serviceType.Services.FirstOrDefault(x => x.ID == ServiceData.CurrentService.ID);
              serviceType.Services.SelectedItem.Name = ServiceData.CurrentService.Name;
              serviceType.Services.SelectedItem.Markup = ServiceData.CurrentService.Markup;
              serviceType.Services.SelectedItem.IdDirectory = ServiceData.CurrentService.IdDirectory;
            }
          }
        }
        // Runs after both the create and edit branches whenever the base response succeeded, even
        // if the expected reply element was missing.
        ServiceData.RefreshServiceData();
        return true;
      }
      // When the base response fails, no service data is changed.
      return false;
    }
    #endregion
  }
}
