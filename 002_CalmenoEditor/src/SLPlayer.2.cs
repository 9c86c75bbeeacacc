/*
 * Previews a script and its video in a browser through Silverlight. A template player .xap gets
 * the video and script swapped in on a background thread while a cancellable progress window is
 * shown. An HTML page sized to the video embeds the package, and Internet Explorer opens it from a
 * temp folder that RemoveTempFiles deletes.
 */
using System;
using System.IO;
using System.Windows;
using Calmeno.Api.ApiHelper;
using Ionic.Zip;
using System.Text;

namespace Calmeno.Editor
{
    using System.Diagnostics;

    class SLPlayer
    {
        public static string PlayerTempFolder
        {
            get { return SettingsProject.CreateFolderCalmeno() + @"\SLPlayer"; }
        }

        public static void ShowSLPlayer(string inAvs, string inWmv, uint videoWidth, uint videoHeight)
        {
            System.IO.Directory.CreateDirectory(PlayerTempFolder);
          
            // The package is named after the script, so C:\x\intro.avs gives intro.xap; the page
            // refers to it by file name only, so it must sit next to SLPlayer.html.
            string xapFilePath = PlayerTempFolder + @"\" + Path.GetFileNameWithoutExtension(inAvs) + ".xap";        
            // If the template is missing or the user cancels, no page is written and no browser
            // opens.
            if (!EmbedAVSToXAP(xapFilePath, inWmv, inAvs))
                return;

            var strWebPage = String.Format("<html><body><object data=\"data:application/x-silverlight-2,\" type=\"application/x-silverlight-2\" width=\"{0}\" height=\"{1}\" > <param name=\"source\" value=\"{2}\"/> <a href=\"http://go.microsoft.com/fwlink/?LinkID=149156&v=3.0.40818.0\" style=\"text-decoration:none\"> <img src=\"http://go.microsoft.com/fwlink/?LinkId=108181\" alt=\"Get Microsoft Silverlight\" style=\"border-style:none\"/> </a> </object></body></html>",
                                            videoWidth,
                                            videoHeight,
                                            Path.GetFileName(xapFilePath));

            var htmlFilePath = PlayerTempFolder + @"\SLPlayer.html";
            using (FileStream fs = new FileStream(htmlFilePath, FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    sw.WriteLine(strWebPage);
                    sw.Flush();
                }
            }

            Process.Start("iexplore.exe", "\"" + htmlFilePath + "\"");
        }

        public static bool EmbedAVSToXAP(string xapFileName, string videoFileName, string avsFileName)
        {
            var playerFileName = AppDomain.CurrentDomain.BaseDirectory + @"player\Calmeno.Player.Silverlight.xap";
            
            if (!File.Exists(playerFileName))
            {
                MessageBox.Show(String.Format("Player XAP-file {0} not found!",  playerFileName));
                return false;
            }

            // The zip work runs on a thread-pool thread through BeginInvoke so the UI thread can
            // show the progress window; the finally block closes that window even if copying or
            // saving throws.
            Action doEmbed = () =>
            {
                try
                {
                    File.Copy(playerFileName, xapFileName, true);

                    // Замена видеофайла и avs-файла в xap-файле.
                    using (ZipFile xapFile = ZipFile.Read(xapFileName))
                    {
                        const string newVideoName = "default.wmv";
                        if (xapFile.ContainsEntry(newVideoName))
                            xapFile.RemoveEntry(newVideoName);
                        // An empty directory puts the file at the archive root under its own name,
                        // which is then looked up and renamed to the fixed entry name the player
                        // reads.
                        xapFile.AddFile(videoFileName, "");
                        xapFile[Path.GetFileName(videoFileName)].FileName = newVideoName;

                        const string newAvsName = "default.avs";
                        if (xapFile.ContainsEntry(newAvsName))
                            xapFile.RemoveEntry(newAvsName);
                        xapFile.AddFile(avsFileName, "");
                        xapFile[Path.GetFileName(avsFileName)].FileName = newAvsName;

                        xapFile.SaveProgress += new EventHandler<SaveProgressEventArgs>(xapFile_SaveProgress);
                        xapFile.Save();
                    }
                }
                finally
                {
                    MarkupResizer.Close();
                }
            };
            // EndInvoke below waits for the worker to finish and rethrows any exception it raised
            // on this thread.
            var result = doEmbed.BeginInvoke(null, null);
            MarkupResizer.Show();
            doEmbed.EndInvoke(result);
            
            //// если это была отмена, то удаляем недокомпелированную xap
            if (MarkupResizer.IsCanceled)
                File.Delete(xapFileName);
            // A cancelled save leaves a partial package, which is deleted above; false stops
            // ShowSLPlayer.
            return !MarkupResizer.IsCanceled;
        }

        static void xapFile_SaveProgress(object sender, SaveProgressEventArgs e)
        {
            // Progress is the percentage of entries saved, so 3 of 4 gives 75; a zero total is
            // skipped to avoid dividing by zero.
            if (e.EntriesTotal != 0)
                MarkupResizer.SetProgress((double)e.EntriesSaved / ((double)e.EntriesTotal) * 100);
            // Copies the progress window's cancel flag into the event, which asks the zip library
            // to abort the save.
            e.Cancel = MarkupResizer.IsCanceled;
        }

        public static void RemoveTempFiles()
        {
            // The recursive delete removes the packages, the page and anything else in the folder.
            if (Directory.Exists(PlayerTempFolder))
                Directory.Delete(PlayerTempFolder, true);
        }
    }
}
