namespace Calmeno.IO
{
    /// <summary>
    /// Содержит константы обозначающие формат файла AVS.
    /// </summary>
    public enum AvsFormatType
    {
        /// <summary>
        /// Формат AVS-100.
        /// </summary>
        Format100 = 0x00,
        /// <summary>
        /// Формат AVS-200.
        /// </summary>
        Format200 = 0x01,
        /// <summary>
        /// Формат AVF-400.
        /// </summary>
        Format400 = 0x02,
        /// <summary>
        /// Values continue the zero-based sequence after Format400; each member's number differs
        /// from its format name.
        /// </summary>
        Format401 = 0x03,
        Format402 = 0x04,
        Format403 = 0x05,
    }
}
