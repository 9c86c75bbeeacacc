/*
 * Saves a project by passing the stream and project straight to WriterFormat402.
 */
using System.IO;

namespace Calmeno.IO
{
    public class Writer
    {

        #region Static Methods

        public static void Write(Stream stream, Editor.ViewModel.AvsProject avsProject)
        {
            WriterFormat402.Writer(stream, avsProject);
        }

        #endregion

    }

}
