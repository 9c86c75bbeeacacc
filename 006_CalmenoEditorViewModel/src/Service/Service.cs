using System.Xml.Linq;
using Calmeno.Editor.ViewModel.Properties;

namespace Calmeno.Editor.ViewModel.Service
{
    /// <summary>
    /// One of the user's online services. ID stays empty until the server has created it; Markup holds
    /// the server's form answer (get_service_form_create/edit) whose struct carries the form's values.
    /// </summary>
    public class Service : ModelBase
    {
        public Service()
        {
            ID = "";
            Name = "";
            LinkImage = "";
        }

        public string ID { get; set; }
        public string Type { get; set; }

        public string Name { get; set; }

        public long IdDirectory { get; set; }
        public long Created { get; set; }
        public XElement Markup { get; set; }
        public string LinkImage { get; set; }

        /// <summary>
        /// The address a popup or sidebar shows for the service (SimpleServiceList writes it into
        /// the object's content): its page on the services server, "service/" and its ID under the
        /// ServicesServer setting; empty until the server has created it.
        /// </summary>
        public string LinkService
        {
            get { return ID == "" ? "" : Settings.Default.ServicesServer + "service/" + ID; }
        }

        /// <summary>
        /// Extension of the local file a service form uploads, e.g. ".pdf".
        /// </summary>
        public string Extension { get; set; }
        public ServiceType ParentServiceType { get; set; }

        /// <summary>
        /// The text the service lists show for the service.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
