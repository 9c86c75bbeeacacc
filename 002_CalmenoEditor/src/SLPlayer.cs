/*
 * Previews a project in a Silverlight player. It first copies a template XAP and swaps in the
 * given video and AVS files as default.wmv and default.avs, with a cancellable progress window. It
 * then writes an HTML page embedding that XAP at the video size and opens the page with
 * iexplore.exe. All generated files go in one temp folder, which RemoveTempFiles deletes.
 */
using System;
using System.IO;
using System.Text;
using static Calmeno.Api.ApiHelper;
using Calmeno.Log;
using Calmeno.Utilities;
using Ionic.Zip;
using System.Windows;
using System.Diagnostics;

namespace Calmeno.Editor
{
    class SLPlayer
    {
       
        public static string PlayerTempFolder
        {
            get
            {
                // Every generated XAP and HTML file lives under this SLPlayer subfolder.
                return SettingsProject.CreateFolderCalmeno() + "\\SLPlayer";
            }
        }

        public static void ShowSLPlayer(string inAvs, string inWmv, uint videoWidth, uint videoHeight)
        {
            Directory.CreateDirectory(PlayerTempFolder);

            // The XAP is named after the AVS file, so lesson.avs produces SLPlayer\lesson.xap.
            string xapFile = PlayerTempFolder + "\\" + Path.GetFileNameWithoutExtension(inAvs) + ".xap";
            if (!EmbedAVSToXAP(xapFile, inWmv, inAvs))
                return;
            
            string html =
"<html><body><object data=\"data:application/x-silverlight-2,\" type=\"application/x-silverlight-2\" width=\"{0}\" height=\"{1}\" > <param name=\"source\" value=\"{2}\"/> <a href=\"http://go.microsoft.com/fwlink/?LinkID=149156&v=3.0.40818.0\" style=\"text-decoration:none\"> <img src=\"http://go.microsoft.com/fwlink/?LinkId=108181\" alt=\"Get Microsoft Silverlight\" style=\"border-style:none\"/> </a> </object></body></html>"; //Путь к XAP, который уже содержит AVS с знаниями и видео

            // The format fills {0} with the width, {1} with the height and {2} with the bare XAP
            // file name. This works because the page and the XAP are written to the same folder.
            string page = String.Format(html, videoWidth, videoHeight, Path.GetFileName(xapFile));

            string htmlFile = PlayerTempFolder + "\\SLPlayer.html";
            using (FileStream fileStr = new FileStream(htmlFile, FileMode.Create))
            using (StreamWriter fileWriter = new StreamWriter(fileStr, Encoding.UTF8))
            {
                fileWriter.WriteLine(page);
                fileWriter.Flush();
            }

            //Запускаем файл в браузере (IE)
            Process.Start("iexplore.exe", "\"" + htmlFile + "\"");
        }

        public static bool EmbedAVSToXAP(string xapFileName, string videoFileName, string avsFileName)
        {
            // The template XAP is looked up in the player subfolder of the application's base
            // directory.
            string existingXapFileName = AppDomain.CurrentDomain.BaseDirectory + @"player\Calmeno.Player.Silverlight.xap";
            
            if (!File.Exists(existingXapFileName))
            {
                ErrorWindow.ShowStaticError("Player XAP-file " + existingXapFileName + " not found!", (UIElement)Application.Current.MainWindow);
                return false;
            }

            Action action = delegate()
            {
                try
                {
                    File.Copy(existingXapFileName, xapFileName, true);
                    using (ZipFile xapFile = ZipFile.Read(xapFileName))
                    {
                        // AddFile with an empty directory puts the entry at the archive root under
                        // its own file name. The indexer then finds it by that name and renames it
                        // to the fixed name. Any old entry is removed first so the name is not
                        // duplicated.
                        if (xapFile.ContainsEntry("default.wmv"))
                            xapFile.RemoveEntry("default.wmv");                   
                        xapFile.AddFile(videoFileName, "");
                        xapFile[Path.GetFileName(videoFileName)].FileName = "default.wmv";
                   
                        if (xapFile.ContainsEntry("default.avs"))
                            xapFile.RemoveEntry("default.avs");
                        xapFile.AddFile(avsFileName, "");
                        xapFile[Path.GetFileName(avsFileName)].FileName = "default.avs";

                        xapFile.SaveProgress += xapFile_SaveProgress;
                        xapFile.Save();
                    }
                }
                finally
                {
                    // Closing the progress window in finally ensures it goes away even when
                    // copying or zipping throws.
                    MarkupResizer.Close();
                }
            };

            // The work runs on a pool thread while the progress window is shown on this thread.
            // EndInvoke waits for the work to finish and rethrows any exception it raised.
            var r = action.BeginInvoke(null, null);
            MarkupResizer.Show(@"Copy files...", true, true);
            action.EndInvoke(r);

            // A cancelled save leaves a partial copy of the XAP, so it is deleted and the method
            // reports false.
            if (MarkupResizer.IsCanceled)
                File.Delete(xapFileName);

            return !MarkupResizer.IsCanceled;
        }

        private static void xapFile_SaveProgress(object sender, SaveProgressEventArgs e)
        {
            // EntriesTotal can be 0 on some progress events, so the update is skipped then. For
            // example, 1 of 4 entries saved reports 25.
            if (e.EntriesTotal != 0)
                MarkupResizer.SetProgress(((double)e.EntriesSaved) / e.EntriesTotal * 100);
            e.Cancel = MarkupResizer.IsCanceled;
        }

        public static void RemoveTempFiles()
        {
            if (Directory.Exists(PlayerTempFolder))
                Directory.Delete(PlayerTempFolder, true);
        }
    }
}
