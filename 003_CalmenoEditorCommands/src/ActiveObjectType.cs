namespace Calmeno.Editor.Commands
{
    /// <summary>
    /// Represents an editor object type.
    /// </summary>
	public enum ActiveObjectType
	{
        /// <summary>
        /// Default object type.
        /// </summary>
		Default = 0,

        /// <summary>
        /// Sidebar object type.
        /// </summary>
        StaticSidebar = 1,

        /// <summary>
        /// Popup object type.
        /// </summary>
        StaticPopup = 2,

        /// <summary>
        /// Picture object type.
        /// </summary>
        StaticPicture = 3,
	};
}
