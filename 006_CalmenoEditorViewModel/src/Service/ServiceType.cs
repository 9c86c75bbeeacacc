namespace Calmeno.Editor.ViewModel.Service
{
    /// <summary>
    /// A kind of online service as the server lists it (get_service_types), with the user's services of
    /// that kind.
    /// </summary>
    public class ServiceType : ModelBase
    {
        public ServiceType()
        {
            Services = new ItemList<Service>();
        }

        public string Type { get; set; }
        public string Name { get; set; }
        public string Name_Ru { get; set; }
        public string Name_En { get; set; }
        public AccessTypes Access { get; set; }
        public string About { get; set; }
        public string Script { get; set; }
        public string CreationNotes { get; set; }
        public string EditingNotes { get; set; }

        public ItemList<Service> Services { get; private set; }

        /// <summary>
        /// The text the service lists show for the type.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
