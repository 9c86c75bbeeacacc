/*
 * Loads an AvsProject from either a bare AVS stream or an ASF file that carries an AVS container.
 * Read picks the source from the first two bytes. ReadAVS then reads three version bytes and hands
 * the stream to the reader for that layout. Versions without a reader give null.
 */
using System.IO;

namespace Calmeno.IO
{
    public class Reader
    {
        public static Calmeno.Editor.ViewModel.AvsProject Read(Stream stream)
        {
            // A fresh ProjectInfo is used, so the caller cannot see progress updates made while
            // loading.
            return Read(stream, new Editor.ViewModel.ProjectInfo());
        }

        public static Calmeno.Editor.ViewModel.AvsProject Read(Stream stream, Editor.ViewModel.ProjectInfo projInfo)
        {
            BinaryReader br = new BinaryReader(stream);

            byte[] id = new byte[2] { 0, 0 };

            id = br.ReadBytes(2);

            // в этой версии формат в котором сохраняется видео файл определяется по сигнатуре идентификатора avs/asf (1002)
            bool isOldFormat = !((id[0] == 42 && id[1] == 136) || (id[0] == 26 && id[1] == 136));

            // Either of the two signatures, or two zero bytes, means the stream itself is AVS
            // data. Anything else is tried as ASF.
            if (!isOldFormat || (id[0] == 0 && id[1] == 0))
            {
                return ReadAVS(stream, projInfo);
            }
            else
            {
                // Rewind because the signature bytes were consumed and IsAsf reads from the
                // current position.
                stream.Seek(0, SeekOrigin.Begin);
                if (Calmeno.IO.FileASF.IsAsf(stream))
                {
                    Stream avsStream = Calmeno.IO.FileASF.ReadAvs(stream);
                    // An ASF file without an AVS container yields null.
                    if (avsStream == null) return null;
                    return ReadAVS(avsStream, projInfo);
                }
                return null;
            }
        }

        private static Calmeno.Editor.ViewModel.AvsProject ReadAVS(Stream stream, Editor.ViewModel.ProjectInfo projInfo)
        {
                stream.Seek(0, SeekOrigin.Begin);

                BinaryReader br = new BinaryReader(stream);
                br.ReadBytes(2);
                // The layout read here is 2 signature bytes, a 4-byte header length, then three
                // version bytes.
                int lenHeader = br.ReadInt32();
                byte[] vers = new byte[3] { 0, 0, 0 };
                vers = br.ReadBytes(3);

                stream.Seek(0, SeekOrigin.Begin); // возвращаем обратно в начало.

                if (vers[0] == 4 && vers[1] == 0 && vers[2] == 0)
                {
                    // No reader of the 4.0.0 layout exists, so such a file can't be opened.
                    return null;
                }
                else if (vers[0] == 4 && vers[1] == 0 && vers[2] == 1)
                {
                    // The 4.0.1 reader takes no ProjectInfo, so progress is set to 0 before the
                    // call and 1 after it.
                    projInfo.ProcessLoadOrSave = (float)0.0;

                    Calmeno.Editor.ViewModel.AvsProject avsProject = ReaderFormat401.Reader(stream);

                    projInfo.ProcessLoadOrSave = (float)1.0;

                    return avsProject;
                }
                else if (vers[0] == 4 && vers[1] == 0 && vers[2] == 2)
                {
                    // The 4.0.2 and 4.0.3 readers receive projInfo directly.
                    return ReaderFormat402.Reader(stream, projInfo);
                }
                else if (vers[0] == 4 && vers[1] == 0 && vers[2] == 3)
                {
                    return ReaderFormat403.Reader(stream, projInfo);
                }
                else if (vers[0] == 2 && vers[1] == 0 && vers[2] == 0)
                {
                    // No reader of the 2.0.0 layout exists.
                    return null;
                }
                else
                {
                    // Format 1.0.0 and unknown versions: no reader exists.
                    return null;
                }

            
        }

    }
}
