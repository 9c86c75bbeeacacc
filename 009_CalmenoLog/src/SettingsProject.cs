/*
 * Keeps the editor's user settings in one shared instance that is loaded from the XML settings
 * store on first access and written back through Save. Instance first builds the object with its
 * built-in defaults and then calls ReadFromXmlFile. That method writes a full file of defaults if
 * none exists, then overwrites each field whose section and key it finds in the store.
 * WriteToXmlFile passes every field to XmlSettingsProgram.WriteParameters as text: numbers in
 * invariant culture, the password as Base64 DPAPI ciphertext, and opened project paths under the
 * numbered keys FileProject1, FileProject2 and onward.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Windows;
using System.IO;
namespace Calmeno.Log
{
    // The values are days: the launcher reads UpdateFrequency as a number of days.
    public enum EnumUpdateFrequency
    {
        UpdateFrequencyOnEveryLaunch = 0,
        UpdateFrequencyDaily = 1,
        UpdateFrequencyWeekly = 7,
        UpdateFrequencyMonthly = 30
    }

    /// <summary>
    /// The member order matches LanguageIndex, where Russian is 0 and English is 1.
    /// </summary>
    public enum Language
    {
        Russian,
        English
    }

    /// <summary>
    /// Определяет, какой механизм воспроизведения использовать в просмотрщике.
    /// </summary>
    public enum MediaElementType
    {
        /// <summary>
        /// Использовать DirectShow.NET.
        /// </summary>
        DirectShow,

        /// <summary>
        /// Использовать MediaElement.
        /// </summary>
        MediaElement,
        /// <summary>
        /// Использовать Emgu.
        /// </summary>
        Emgu,
        
        /// <summary>
        /// Использовать VLC.
        /// </summary>
        VlcPlayer,
        /// <summary>
        /// Использовать MPlayer.
        /// </summary>
        MPlayer,
        /// <summary>
        /// No engine chosen yet: the player factory's starting value.
        /// </summary>
        None
        
    }


    public class SettingsProject
    {
        /// <summary>
        /// Holds a culture name such as "ru-RU" or "en-US", which GetCultureInfo and LanguageIndex
        /// read.
        /// </summary>
        private string _language;
        /// <summary>
        /// This public field is the same storage the LauncherFrequency property reads and writes,
        /// and it is stored as its integer value in days.
        /// </summary>
        public EnumUpdateFrequency _launcherFrequency;
        private MediaElementType _mediaElementType;
        private double _leftPanelSize;
        public List<string> ProjectFileList { get; set; }
        public string LastUserName { get; set; }
        public string LastUserPwd { get; set; }
        public string LastUserMail { get; set; }
        public string LastUserPwdHash { get; set; }

        public bool ShowIntroWindow { get; set; }
        public bool ErrorClosingApp { get; set; }

        public bool SavePwd { get; set; }
        public bool MaximizedWindow { get; set; }

        /// <summary>
        /// Created on the first read of Instance and then kept for the life of the process.
        /// </summary>
        private static SettingsProject _instance;

        public static SettingsProject Instance
        {
            get
            {
                // Defaults are set before the store is read, so any key missing from the file
                // keeps the constructor's value.
                if (_instance == null)
                {
                    _instance = new SettingsProject();
                    _instance.ReadFromXmlFile();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Сохраняет параметры приложения в xml файле
        /// </summary>
        public static void Save()
        {
            // Writes nothing until Instance has been read at least once, so settings that were
            // never loaded are never saved.
            if (_instance != null) _instance.WriteToXmlFile();
        }


        /// <summary>
        /// These defaults are the values ReadFromXmlFile leaves in place for keys absent from the
        /// store, and the values written when no settings file exists yet.
        /// </summary>
        public SettingsProject()
        {
            _language = Thread.CurrentThread.CurrentUICulture.Name;
            _language = "en-US";
            LastUserPwd = string.Empty;
            _launcherFrequency = EnumUpdateFrequency.UpdateFrequencyWeekly;
            _mediaElementType = MediaElementType.Emgu;
            _leftPanelSize = 250;
            ProjectFileList = new List<string>();
            ShowIntroWindow = false;
            ErrorClosingApp = true;
            MaximizedWindow = true;

        }
        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }

        /// <summary>
        /// Maps the culture name to a list position: "ru-RU" gives 0 and any other name gives 1.
        /// The setter maps 0 to "ru-RU" and every other value, negatives included, to "en-US".
        /// </summary>
        public int LanguageIndex
        {
            get
            {
                if (_language == "ru-RU")
                {
                    return 0;
                }
                else if (_language == "en-US")
                {
                    return 1;
                }
                else return 1;

            }
            set
            {
                switch (value)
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
            }
        }

        /// <summary>
        /// Despite its name, this property returns and takes the enum value itself, not a number.
        /// </summary>
        public MediaElementType MediaElementTypeIndex
        {
            get { return _mediaElementType; }
            set { _mediaElementType = value; }
        }

        public EnumUpdateFrequency LauncherFrequency
        {
            get { return _launcherFrequency; }
            set { _launcherFrequency = value; }
        }

        public double LeftPanelSize
        {
            get { return _leftPanelSize; }
            set { _leftPanelSize = value; }
        }

        public CultureInfo GetCultureInfo()
        {
            // new CultureInfo throws CultureNotFoundException if _language is not a culture name
            // .NET recognises.
            return new CultureInfo(_language);
        }

        public CultureInfo GetCultureEN()
        {
            return new CultureInfo("en-US");
        }

        public void WriteToXmlFile()
        {

            XmlSettingsProgram.WriteParameters("MainSettings", "Language", _language, "MediaElementType", _mediaElementType.ToString(), "ShowIntroWindow", ShowIntroWindow.ToString(),
                                                                 "ErrorClosingApp", ErrorClosingApp.ToString(), "MaximizedWindow", MaximizedWindow.ToString());
            // Writes the day count rather than the enum name, so Weekly is stored as "7".
            XmlSettingsProgram.WriteParameters("LauncherSettings", "UpdateFrequency", ((int)_launcherFrequency).ToString(CultureInfo.InvariantCulture));
            // Invariant culture gives a fixed decimal point, so 250.5 is written as "250.5" on any
            // machine, and the read at 284 uses the same culture.
            XmlSettingsProgram.WriteParameters("Interface", "LeftPanelSize", _leftPanelSize.ToString(CultureInfo.InvariantCulture));


            // Null is turned into an empty string so that every write below receives a string.
            if (LastUserName == null) LastUserName = string.Empty;
            // An empty name writes nothing, so any name already in the store stays there.
            if (!string.IsNullOrEmpty(LastUserName)) XmlSettingsProgram.WriteParameters("MainSettings", "LastUserName", LastUserName);
            if (LastUserMail == null) LastUserMail = string.Empty;
            XmlSettingsProgram.WriteParameters("Service", "LastUserMail", LastUserMail);
            if (LastUserPwdHash == null) LastUserPwdHash = string.Empty;
            XmlSettingsProgram.WriteParameters("MainSettings", "LastUserPwdHash", LastUserPwdHash);
            if (LastUserPwd == null) LastUserPwd = string.Empty;
            // The saved password is encrypted for the Windows user (DPAPI), not kept as typed.
            XmlSettingsProgram.WriteParameters("MainSettings", "LastUserPwd", Convert.ToBase64String(ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(LastUserPwd), null, DataProtectionScope.CurrentUser)));
            XmlSettingsProgram.WriteParameters("MainSettings", "SavePwd", SavePwd.ToString());

            // Numbering starts at 1 to match the read loop at 293, which begins at FileProject1
            // and stops at the first missing number.
            int _index = 1;
            foreach (string _item in ProjectFileList)
            {
                XmlSettingsProgram.WriteParameters("OpenedProjectFiles", "FileProject" + _index.ToString(), _item);
                _index++;
            }
        }

        public void ReadFromXmlFile()
        {
            // With no file present, the constructor's defaults are written first so the reads
            // below have a file to work on.
            if (!XmlSettingsProgram.ExistsFile())
            {
                WriteToXmlFile();
            }
            object value = XmlSettingsProgram.GetValueParameter("MainSettings", "Language");
            // Language is set to "en-US" whatever the store holds.
            _language = "en-US";
            value = XmlSettingsProgram.GetValueParameter("MainSettings", "ShowIntroWindow");
            if (value != null)
            {
                try
                {
                    // Boolean.Parse accepts "True" or "False" in any letter case, as bool.ToString
                    // writes them. For other text the exception is logged and the field keeps its
                    // default.
                    ShowIntroWindow = Boolean.Parse((string)value);
                }
                catch (Exception ex)
                {
                    ex.Log();
                }
            }
            else
            {
                ShowIntroWindow = false;
            }

            value = XmlSettingsProgram.GetValueParameter("MainSettings", "MaximizedWindow");
            if (value != null)
            {
                try
                {
                    MaximizedWindow = Boolean.Parse((string)value);
                }
                catch (Exception ex)
                {
                    ex.Log();
                }
            }
            else
            {
                MaximizedWindow = true;
            }


            value = XmlSettingsProgram.GetValueParameter("MainSettings", "ErrorClosingApp");
            if (value != null)
            {
                try
                {
                    ErrorClosingApp = Boolean.Parse((string)value);
                }
                catch (Exception ex)
                {
                    ex.Log();
                }
            }
            else
            {
                ErrorClosingApp = true;
            }

            value = XmlSettingsProgram.GetValueParameter("LauncherSettings", "UpdateFrequency");
            if (value != null)
            {
                EnumUpdateFrequency _frequency;
                // Enum.TryParse accepts the stored number, for example "7" becomes
                // UpdateFrequencyWeekly. A number that is not a defined member, such as "3", is
                // also accepted as that value. If parsing fails, _frequency is zero, which means
                // UpdateFrequencyOnEveryLaunch.
                Enum.TryParse<EnumUpdateFrequency>(value.ToString(), true, out _frequency);
                _launcherFrequency = _frequency;
            }
            value = XmlSettingsProgram.GetValueParameter("Interface", "LeftPanelSize");
            if ((value != null))
            {
                try
                {
                    // Text that cannot be converted sets the panel to 200, not to the
                    // constructor's 250.
                    _leftPanelSize = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
                catch
                {
                    _leftPanelSize = 200;
                }
            }
            // The list is emptied first so that reading the store replaces its contents instead of
            // adding to them.
            ProjectFileList.Clear();
            int _index = 1;
            value = XmlSettingsProgram.GetValueParameter("OpenedProjectFiles", "FileProject1");
            // Reads FileProject1, FileProject2 and so on until a key is missing. If the file has
            // FileProject1 and FileProject3, only the first path is loaded.
            while (value != null)
            {
                ProjectFileList.Add(value.ToString());
                _index++;
                value = XmlSettingsProgram.GetValueParameter("OpenedProjectFiles", "FileProject" + _index.ToString());
            }
            value = XmlSettingsProgram.GetValueParameter("MainSettings", "LastUserName");
            if (value != null)
            {
                this.LastUserName = (string)value;
            }
            value = XmlSettingsProgram.GetValueParameter("Service", "LastUserMail");
            if (value != null)
            {
                this.LastUserMail = (string)value;
            }
            value = XmlSettingsProgram.GetValueParameter("MainSettings", "LastUserPwdHash");
            if (value != null)
            {
                this.LastUserPwdHash = (string)value;
            }
            value = XmlSettingsProgram.GetValueParameter("MainSettings", "LastUserPwd");
            if (value != null)
            {
                // The raw stored text is assigned first, so it remains the value if decryption
                // below fails.
                this.LastUserPwd = (string)value;
                // A file that an older editor wrote holds the password as typed, and it is kept so.
                try
                {
                    // Only the same Windows user account can unprotect the data. Text that is not
                    // Base64 raises FormatException, and Base64 that is not DPAPI data for this
                    // user raises CryptographicException. Both leave the raw text in place.
                    this.LastUserPwd = System.Text.Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String((string)value), null, DataProtectionScope.CurrentUser));
                }
                catch (FormatException) { }
                catch (CryptographicException) { }
            }
            value = XmlSettingsProgram.GetValueParameter("MainSettings", "SavePwd");
            if (value != null)
            {
                this.SavePwd = Boolean.Parse(value.ToString());
            }
        }

        public static string CreateFolderCalmeno()
        {
            // Builds a path under the roaming application data folder, for example
            // …\AppData\Roaming\CalmenoEditor, creates the folder if it is missing and returns the
            // path.
            string folderEditor = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalmenoEditor";
            if (!Directory.Exists(folderEditor)) Directory.CreateDirectory(folderEditor);
            return folderEditor;
        }

    }
}
