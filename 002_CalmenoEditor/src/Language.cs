namespace Calmeno.Editor
{
    using System.Xml.Serialization;

    /// <summary>
    /// Язык редактора.
    /// </summary>
    public enum Language
    {
        /// <summary>
        /// Русский.
        /// </summary>
        Russian,

        /// <summary>
        /// Английский.
        /// </summary>
        English
    }
}
