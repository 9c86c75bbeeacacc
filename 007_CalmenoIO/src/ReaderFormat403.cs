/*
 * Loads format 4.0.3 projects by passing the stream to ReaderFormat402's shared reader with the
 * 4.0.3 format value. As for 4.0.2, markers are read with their object ids and close buttons start
 * off. Float sizes are picked by field length.
 */
namespace Calmeno.IO
{
    using static Calmeno.Api.ApiHelper;
    using Calmeno.Editor.ViewModel;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// класс загрузки файлов формата 4.03
    /// </summary>
    public class ReaderFormat403
    {
        public static AvsProject Reader(Stream stream)
        {
            // The new ProjectInfo is never handed back, so the caller gets no progress.
            return Reader(stream, new Editor.ViewModel.ProjectInfo());
        }
        /// <summary>
        /// 4.0.3 keeps 4.0.2's layout and adds fields, which the 4.0.2 reader reads too.
        /// </summary>
        public static AvsProject Reader(Stream stream, ProjectInfo projInfo)
        {
            return ReaderFormat402.Reader(stream, projInfo, AvsFormatType.Format403);
        }

        private static string ToString(byte[] inArray)
        {
            // Decodes the whole array as UTF-8, and NUL characters are not trimmed.
            return Encoding.GetEncoding("utf-8").GetString(inArray, 0, inArray.Length);
        }

        private static VideoFile GetVideo(uint id, AvsProject avs)
        {
            IEnumerable<VideoFile> videos = avs.Videos.Where(videofile => videofile.ID == id);
            foreach (VideoFile video in videos)
            {
                return video;
            }
            return null;
        }

        private static Scenario GetScenario(uint id, AvsProject avs)
        {
            // Unlike ReaderFormat402's version, this looks only in avs.Scenarios and never checks
            // StartScenario.
            IEnumerable<Scenario> scenarios = avs.Scenarios.Where(scenario => scenario.ID == id);
            foreach (Scenario scenario in scenarios)
            {
                return scenario;
            }
            return null;
        }
    }
}
