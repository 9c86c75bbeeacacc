/*
 * Launches a preview of a video together with its avs path in one of two external players. The two
 * paths are handed over either through a generated HTML page or through an XML settings file. The
 * HTML route URL-encodes both paths and embeds a player movie from the assembly's player folder.
 * It writes the page into the folder returned by SettingsProject.CreateFolderCalmeno and opens it
 * in iexplore.exe, and RemoveHtmlFlvPlayer later deletes that same page. The other route writes
 * data.xml beside airplayer.exe under the application's base directory and starts that executable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Calmeno.Editor;
using Calmeno.Log;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Web;

namespace Calmeno.Editor
{
    class FlvPlayer
    {
        public static void ShowFLVPlayer(string inAvs, string inFlv, uint videoWidth, uint videoHeight)
        {
            // Encoding keeps characters such as & or spaces in the paths from breaking the
            // flashvars string, where & separates avs from video.
            inAvs = HttpUtility.UrlEncode(inAvs);
            inFlv = HttpUtility.UrlEncode(inFlv);

            Assembly executing = System.Reflection.Assembly.GetExecutingAssembly();
            string executingDir = Path.GetDirectoryName(executing.Location);

            // This is the absolute local path of the player movie, used both as the object's movie
            // param and as the embed src.
            string flvPlayerFilename = executingDir + "\\player\\Main.swf";

            // The page carries the same settings twice, once in the object params and again in the
            // nested embed, with width and height taken from the video size.
            string result =
                "<html>" +
                    "<body>" +
                        "<object id=\"player2\" classid=\"clsid:d27cdb6e-ae6d-11cf-96b8-444553540000\" width=\"" + videoWidth.ToString() + "\" height=\"" + videoHeight.ToString() + "\" codebase=\"http://active.macromedia.com/flash7/cabs/ swflash.cab#version=9,0,124\">" +
                           "  <param name=\"movie\" value=\"" + flvPlayerFilename + "\">" +
                           "  <param name=\"allowFullScreen\" value=\"true\">" +
                           "  <param name=\"allowScriptAccess\" value=\"always\">" +
                           "  <param name=\"flashvars\" value='avs=" + inAvs + "&video=" + inFlv + "'>" +
                                "  <embed " +
                                    "src=\"" + flvPlayerFilename + "\" " +
                                    "    width=\"" + videoWidth.ToString() + "\"" +
                                    "    height=\"" + videoHeight.ToString() + "\"" +
                                    "    allowFullscreen=\"true\"" +
                                    "    allowScriptAccess=\"always\"" +
                                    "    flashvars='avs=" + inAvs + "&video=" + inFlv + "'" +
                                    "    pluginspage=\"http://www.macromedia.com/shockwave/download/index.cgi?P1_Prod_Version=ShockwaveFlash\">" +
                                "  </embed> " +
                        "</object>" +
                    " </body>" +
                " </html>";

            string resultName = SettingsProject.CreateFolderCalmeno() + "\\FlvPlayer.html";
            // FileMode.Create overwrites any page left from an earlier preview.
            using (var fs = new FileStream(resultName, FileMode.Create))
            {
                using (var sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    sw.WriteLine(result);
                    sw.Flush();
                }
            }

            Process.Start("iexplore.exe", resultName);
        }

        public static void ShowAdobeAirFLVPlayer(string inAvs, string inFlv, uint videoWidth, uint videoHeight, string lng)
        {
            if (string.IsNullOrEmpty(lng))
                lng = "en-US";

            string filePath = AppDomain.CurrentDomain.BaseDirectory + "player\\AirPlayer\\airplayer.exe";
            string folder = AppDomain.CurrentDomain.BaseDirectory + "\\player\\AirPlayer\\";

            XDocument document = new XDocument(
                new XElement("PlayerSettings",
                    new XElement("AvsFile", inAvs),
                    new XElement("VideoFile", inFlv),
                    new XElement("Language", lng)
                    )
                );
            try
            {
                // If data.xml can't be saved, the user sees an error over the main window and the
                // player executable is not started.
                document.Save(folder + "data.xml");
            }
            catch
            {
                ErrorWindow.ShowStaticMessage("Can not start the preview, because not enough rights to create the file.", Application.Current.MainWindow);
                return;
            }
            ProcessStartInfo runInfo = new ProcessStartInfo(filePath);
            Process.Start(runInfo);
        }

        public static void RemoveHtmlFlvPlayer()
        {
            // This is the same path ShowFLVPlayer writes to, and the delete is skipped when no
            // page exists.
            string htmlFlvPlayer = SettingsProject.CreateFolderCalmeno() + "\\FlvPlayer.html";
            if (File.Exists(htmlFlvPlayer))
            {
                File.Delete(htmlFlvPlayer);
            }
        }
    }
}
