namespace Calmeno.Editor.ViewModel
{
    /// <summary>
    /// Параметры видеофайла.
    /// </summary>
    public class VideoFileParameters
    {
        /// <summary>
        /// Ширина видеофайла.
        /// </summary>
        public static uint VideoWidth { get; set; }

        /// <summary>
        /// Высота видеофайла.
        /// </summary>
        public static uint VideoHeight { get; set; }
    }
}
