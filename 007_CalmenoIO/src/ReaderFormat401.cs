namespace Calmeno.IO
{
    using Calmeno.Editor.ViewModel;
    using System.IO;

    /// <summary>
    /// класс загрузки файлов формата 4.01: the layout WriterFormat401 writes, read by the 4.0.2
    /// reader, which knows where 4.0.1 differs.
    /// </summary>
    public class ReaderFormat401
    {
        public static AvsProject Reader(Stream stream)
        {
            return ReaderFormat402.Reader(stream, null, AvsFormatType.Format401);
        }
    }
}
