/*
 * Carries the settings for saving an AVS file as one object: the target file name, the format
 * type, the file service helper and the culture, each settable again after construction.
 */
using Calmeno.IO;
using System.Globalization;

namespace Calmeno.Editor
{
    public class InfoSaveAvs
    {
        public InfoSaveAvs(string fileName, AvsFormatType typeAvs, FileServiceHelper fileService, CultureInfo culture)
        {
            FileService = fileService;
            FileName = fileName;
            TypeFormat = typeAvs;
            Culture = culture;
        }

        public string FileName { get; set; }
        public AvsFormatType TypeFormat { get; set; }
        public FileServiceHelper FileService { get; set; }
        public CultureInfo Culture { get; set; }
    }
}
