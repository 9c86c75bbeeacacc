/*
 * Holds the editor's program settings: UI language, video player type, statistics update interval,
 * left panel width and the list of opened project files. The constructor sets defaults.
 * ReadFromXmlFile overlays any values found in XmlSettingsProgram, first writing the defaults out
 * if no settings file exists. WriteToXmlFile stores the current values in named sections. Language
 * is kept as a culture name but exposed as an index, and setting the index applies the culture and
 * raises a change notification. CreateFolderCalmeno supplies the per-user folder that other
 * classes write generated files into.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using Calmeno.Editor.ViewModel;
using Microsoft.Win32;
using Calmeno.Editor.Controls.Wpf;
using Calmeno.Editor.Controls.Wpf.VideoControl;
using MediaElementType = Calmeno.Log.MediaElementType;

namespace Calmeno.Editor
{
  public class SettingsProject : ModelBase
  {
    #region Поля

    private string _language;
    public Int32 _launcherFrequency;
    private MediaElementType _mediaElementType;

    #endregion

    #region Свойства

    public List<string> ProjectFileList { get; set; }

    #endregion

    #region Конструктор

    public SettingsProject()
    {
      // Starts from the thread's UI culture name. For example "de-DE" is kept as is, and
      // LanguageIndex then reports 1.
      _language = Thread.CurrentThread.CurrentUICulture.Name;
      _launcherFrequency = 30;
      _mediaElementType = MediaElementType.DirectShow;
      _leftPanelSize = 250;
      ProjectFileList = new List<string>();
    }

    #endregion

    #region Индексы языка.

    /// <summary>
    /// "ru-RU" maps to 0; "en-US" and any other name map to 1.
    /// </summary>
    public int LanguageIndex
    {
      get
      {
        if ( _language == "ru-RU" )
          return 0;
        if ( _language == "en-US" )
          return 1;
        return 1;
      }

      set
      {
        // Any index other than 0 selects "en-US", so 5 gives "en-US".
        switch ( value )
        {
          case 0:
            _language = "ru-RU";
            break;
          case 1:
            _language = "en-US";
            break;
          default:
            _language = "en-US";
            break;
        }

        // The culture is applied before the notification, so listeners reacting to it see the new
        // culture.
        SetCulture();
        OnPropertyChanged( "LanguageIndex" );
      }
    }

    #endregion

    #region Индекс типа видеопроигрователя

    /// <summary>
    /// Unlike LanguageIndex, this setter raises no change notification.
    /// </summary>
    public MediaElementType MediaElementTypeIndex
    {
      get { return _mediaElementType; }
      set
      {
        _mediaElementType = value;
      }
    }

    #endregion

    #region Частота анализа результатов

    /// <summary>
    /// Интевал обновления статистики в секундах
    /// </summary>
    public int LauncherFrequency
    {
      get { return _launcherFrequency; }
      set { _launcherFrequency = value; }
    }

    #endregion

    #region Размер левой панели по умолчанию

    public double LeftPanelSize
    {
      get { return _leftPanelSize; }
      set { _leftPanelSize = value; }
    }

    private double _leftPanelSize;

    #endregion

    #region Стандартные методы доступа к культурам в формате .Net

    /// <summary>
    /// Метод доступа к культурной информации
    /// </summary>
    public CultureInfo GetCultureInfo()
    {
      return new CultureInfo( _language );
    }

    public void SetCulture()
    {
      // new CultureInfo throws CultureNotFoundException if _language is not a valid culture name.
      CultureChanger.CurrentCulture = new CultureInfo( _language );
    }

    public CultureInfo GetCultureEN()
    {
      return new CultureInfo( "en-US" );
    }

    #endregion

    #region Запись и чтение настроек программы

    public void WriteToXmlFile()
    {
      XmlSettingsProgram.WriteParameters( "MainSettings", "Language", _language, "MediaElementType", _mediaElementType.ToString() );
      // Numbers are written with the invariant culture, matching the invariant parsing of
      // LeftPanelSize in ReadFromXmlFile.
      XmlSettingsProgram.WriteParameters( "LauncherSettings", "UpdateFrequency", _launcherFrequency.ToString( CultureInfo.InvariantCulture ) );
      XmlSettingsProgram.WriteParameters( "Interface", "LeftPanelSize", _leftPanelSize.ToString( CultureInfo.InvariantCulture ) );

      // Keys are numbered from 1: FileProject1, FileProject2 and so on.
      int file = 1;
      foreach ( var fileName in ProjectFileList )
      {
        XmlSettingsProgram.WriteParameters( "OpenedProjectFiles", "FileProject" + file, fileName );
        ++file;
      }
    }

    public void ReadFromXmlFile()
    {
      // On first run the constructor defaults are written out, so the reads below return those
      // defaults.
      if ( XmlSettingsProgram.ExistsFile() == false )
      {
        WriteToXmlFile();
      }

      // Each key is optional. A null result leaves the current value, usually the constructor
      // default.
      object val = XmlSettingsProgram.GetValueParameter( "MainSettings", "Language" );
      if ( val != null )
        _language = (string)val;

      val = XmlSettingsProgram.GetValueParameter( "MainSettings", "MediaElementType" );
      if ( val != null )
      {
        // Any stored value other than DirectShow selects MediaElement.
        if ( (string)val == "DirectShow" )
          _mediaElementType = MediaElementType.DirectShow;
        else
          _mediaElementType = MediaElementType.MediaElement;
      }

      val = XmlSettingsProgram.GetValueParameter( "LauncherSettings", "UpdateFrequency" );
      if ( val != null )
        _launcherFrequency = Convert.ToInt32( val );

      val = XmlSettingsProgram.GetValueParameter( "Interface", "LeftPanelSize" );
      if ( val != null )
        _leftPanelSize = Convert.ToDouble( val, CultureInfo.InvariantCulture );

      // Clearing first keeps repeated reads from duplicating entries.
      ProjectFileList.Clear();
      int file = 1;
      // Reads consecutive keys until the first missing one. If FileProject1, FileProject2 and
      // FileProject4 are stored, only two paths are loaded.
      val = XmlSettingsProgram.GetValueParameter( "OpenedProjectFiles", "FileProject" + 1 );
      while ( val != null)
      {
        ProjectFileList.Add( val.ToString() );
        ++file;
        val = XmlSettingsProgram.GetValueParameter( "OpenedProjectFiles", "FileProject" + file );
      }
    }

    #endregion

    #region Статические методы

    public static string CreateFolderCalmeno()
    {
      // This resolves to a CalmenoEditor folder under the roaming application-data directory. It
      // is created if missing, so callers can write into it right away.
      string path = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ) + @"\CalmenoEditor";
      if ( Directory.Exists( path ) == false )
        Directory.CreateDirectory( path );
      return path;
    }

    #endregion
  }
}
