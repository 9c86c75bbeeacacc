/*
 * Launches video playback outside the editor in one of two ways. ShowFLVPlayer URL-encodes the two
 * paths and embeds them as flashvars in an HTML page hosting the Flash player from the program's
 * player folder. It writes that page into the per-user Calmeno folder and opens it in Internet
 * Explorer. RemoveHtmlFlvPlayer deletes that page. ShowAdobeAirFLVPlayer instead writes both paths
 * into a data.xml file beside an AIR player executable and starts that executable. Neither method
 * waits for the started process.
 */
using System.Reflection;
using System.IO;
using System.Web;
using System.Diagnostics;
using System.Text;
using System.Xml.Linq;

namespace Calmeno.Editor
{
  class FlvPlayer
  {
    #region Показ и удаление плеера

    public static void ShowFLVPlayer( string inAvs,

                                      string inFlv,

                                      uint videoWidth,

                                      uint videoHeight )
    {

      // Кодирование в формат URL

      inAvs = HttpUtility.UrlEncode( inAvs );

      // The flashvars string separates avs and video with '&', so characters such as '&', '=' or
      // spaces in a path would break it if left unencoded.
      inFlv = HttpUtility.UrlEncode( inFlv );

      var thisExe = System.Reflection.Assembly.GetExecutingAssembly();

      // The player files are found relative to the running assembly's folder, not the current
      // working directory.
      var file = Path.GetDirectoryName( thisExe.Location );

      // Адрес флешки
      
      string swfFile = file + @"\player\Main.swf";

      // Шаблон Html - страницы flv плеера

      string resource = @"<html><body><object id=""player2"" classid=""clsid:d27cdb6e-ae6d-11cf-96b8-444553540000""" +

                        " width=\"" + videoWidth + "\"" +

                        " height=\"" + videoHeight + "\"" +

                        " codebase=\"http://active.macromedia.com/flash7/cabs/" +

                        @" swflash.cab#version=9,0,124""> " +

                        @" <param name=""movie"" value=""" + swfFile + @"""> " +

                        @" <param name=""allowFullScreen"" value=""true""> " +

                        @" <param name=""allowScriptAccess"" value=""always""> " +

                        @" <param name=""flashvars"" value='avs=" + inAvs + @"&video=" + inFlv + @"'> " +

                        @" <embed src=""" +swfFile+ @"""" +

                        @"     width=""" + videoWidth + @"""" +

                        @"    height=""" + videoHeight + @"""" +

                        @"    allowFullscreen=""true""" +

                        @"    allowScriptAccess=""always""" +

                        @"    flashvars='avs=" + inAvs + @"&video=" + inFlv + @"'" +

                        @"    pluginspage=""http://www.macromedia.com/shockwave/download/index.cgi?P1_Prod_Version="+

                        @"ShockwaveFlash"">" +

                        @"  </embed>" +

                        @" </object> </body> </html>";

      // Путь запуска Html-страницы через браузер.

      string losalFile = SettingsProject.CreateFolderCalmeno() + @"\FlvPlayer.html";

      // Запись ресурса в файл.
      using (var f = new FileStream( losalFile, FileMode.Create ))
      using ( var sw = new StreamWriter( f, Encoding.UTF8 ) )
      {
        // The page is written as UTF-8, and FileMode.Create overwrites the page from any earlier
        // call.
        sw.WriteLine( resource );
        sw.Flush();
      }

      // Запуск Internet Explorer.
      Process.Start( "iexplore.exe",

                     losalFile );

    }


    /// <summary>
    /// Builds the same path that ShowFLVPlayer writes to. If no page exists it does nothing, though
    /// CreateFolderCalmeno still creates the folder.
    /// </summary>
    public static void RemoveHtmlFlvPlayer()
    {
      // Путь запуска Html-страницы через браузер.
      var file = SettingsProject.CreateFolderCalmeno() + @"\FlvPlayer.html";
      if ( File.Exists( file ) )
        File.Delete( file );
    }

    #endregion

    /// <summary>
    /// Unlike the HTML variant, the paths are not URL-encoded here, because XElement escapes them
    /// as XML text.
    /// </summary>
    public static void ShowAdobeAirFLVPlayer( string inAvs,

                                              string inFlv,

                                              uint videoWidth,

                                              uint videoHeight )
    {
      var thisExe = System.Reflection.Assembly.GetExecutingAssembly();
      var file = Path.GetDirectoryName( thisExe.Location );

      // Адрес запуска файла плеера

      string airPlayerFile = file + @"\player\AirPlayer\airplayer.exe";

      //Путь формирования файла данных для будущего плеера

      string settingPlayerFile = file + @"\player" + @"\AirPlayer\";

      // The settings file holds a PlayerSettings root with AvsFile and VideoFile children.
      XDocument xSettingPlayer = new XDocument( 
        new XElement( "PlayerSettings",
        new XElement( "AvsFile", inAvs ),
        new XElement( "VideoFile", inFlv )));
            // The file is saved before the player starts so the player finds it on launch, and it
            // is overwritten on every call.
            xSettingPlayer.Save(settingPlayerFile + "data.xml");

      // Запуск плеера
      Process.Start( airPlayerFile );
    }
  }
}
