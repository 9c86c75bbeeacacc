using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
namespace Calmeno.Editor.Controls.Wpf
{
    /// <summary>
    /// All settings share one file in the roaming profile: a Configuration root, one child per
    /// configuration type, and one grandchild per parameter. Nothing is cached; every call reads
    /// the file again, and writers rewrite it whole.
    /// </summary>
    public class XmlSettingsProgram
    {
        /// <param name="ConfigurationType">Configuration type. Examples «Settings», «LastOpenedFile»</param>
        /// <param name="parameters">Pair first the Name of elements second the Value of elements, example "SearchPath", "C:/Images"</param>
        public static void WriteParameters(string ConfigurationType, params string[] parameters)
        {

            // путь к папке в AppData\Roaming этом приложения
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalmenoEditor";
            // если в AppData\Roaming нет папки программы,создаем эту папку
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // путь к файлу настроек
            string sourse = path + "\\CalmenoEditorSettings.xml";
            XElement setting;
            // если такого файла нет, создаем его
            if (!File.Exists(sourse))
            {
                File.Create(sourse).Close();//close - иначе файл останется занят и его нельзя будет сохранить
                // создаем корневой элемент в файле
                setting = new XElement("Configuration");
                setting.Save(sourse);
            }
            // загружаем созданный файл
            XElement configuration = XElement.Load(sourse);
            // ищем в файле элементы 
            XElement configurationType = configuration.Elements().SingleOrDefault(x => x.Name == ConfigurationType);
            // SingleOrDefault throws if the root holds two elements with this name, so each type
            // must stay unique.
            if (configurationType == null)
            {
                // The type is used as an element name, so it must be a valid XML name, for example
                // "LastOpenedFile" and not "Last file".
                configurationType = new XElement(ConfigurationType);
                configuration.Add(configurationType);
            }
            //save parameters
            if (parameters.Length >= 2)
            {
                // Arguments are read in pairs: ("SearchPath", "C:/Images", "Theme", "Dark") writes
                // two elements, one per name.
                for (int i = 0; i < parameters.Length; i += 2)
                {
                    // A null name skips the whole pair, including its value.
                    if (parameters[i] != null)
                    {
                        XElement parameter = configurationType.Elements().SingleOrDefault(x => x.Name == parameters[i]);
                        if (parameter == null)
                        {
                            parameter = new XElement(parameters[i]);
                            configurationType.Add(parameter);
                        }
                        string val = parameters[i + 1];
                        // A null value keeps the existing text, or leaves a newly created element
                        // empty. Pass "" to clear a value.
                        if (val != null) { parameter.Value = parameters[i + 1]; }

                    }
                }
            }
            // The type section is saved even when no pairs were given, so a call with only a type
            // creates an empty section.
            configuration.Save(sourse);
        }

        /// <summary>
        /// Checks only that the folder and file exist, not that the file holds valid XML.
        /// </summary>
        public static bool ExistsFile()
        {
            // путь к папке в AppData\Roaming этом приложения
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalmenoEditor";
            // если в AppData\Roaming есть папка программы
            if (Directory.Exists(path))
            {
                // путь к файлу настроек
                string sourse = path + "\\CalmenoEditorSettings.xml";
                // если есть файл настроек
                if (File.Exists(sourse))
                {
                    return true;
                }
            }
            return false;
        }

        /// <param name="ConfigurationType">Configuration type. Examples «Settings», «LastOpenedFile»</param>
        /// <param name="parameters">Name of elements</param>
		public static void RemoveParameter(string ConfigurationType, params string[] parameters)
		{
			// путь к папке в AppData\Roaming этом приложения
			string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalmenoEditor";
			// если в AppData\Roaming есть папка программы
			if (Directory.Exists(path))
			{
				// путь к файлу настроек
				string sourse = path + "\\CalmenoEditorSettings.xml";
				// если есть файл настроек
				if (File.Exists(sourse))
				{
					// загружаем файл настроек
					XElement configuration = XElement.Load(sourse);
					// ищем в нем элемент (режим) с названием ConfigurationType
					XElement configurationType = configuration.Elements().SingleOrDefault(x => x.Name == ConfigurationType);
					// если есть такой элемент
					if (configurationType != null)
					{
						// Each name is removed on its own, and names that are not present are
						// ignored. The file is saved even if nothing was removed.
						for (int i = 0; i < parameters.Length; i++)
						{
							XElement parameter = configurationType.Elements().SingleOrDefault(x => x.Name == parameters[i]);
							if (parameter != null)
							{
								parameter.Remove();
							}
						}
					}
					// заносим изменения в файл настроек
					configuration.Save(sourse);
				}
			}
		}

		/// <summary>
		/// Returns the element text as a string boxed in object. The result is null when the
		/// folder, file, section or element is missing, and "" when the element exists but is
		/// empty.
		/// </summary>
		public static object GetValueParameter(string ConfigurationType, string parameter)
		{
			// путь к папке в AppData\Roaming этом приложения
			string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalmenoEditor";
			// если в AppData\Roaming есть папка программы
			if (Directory.Exists(path))
			{
				// путь к файлу настроек
				string sourse = path + "\\CalmenoEditorSettings.xml";
				// если есть файл настроек
				if (File.Exists(sourse))
				{
					// загружаем файл настроек
					XElement configuration = XElement.Load(sourse);
					// ищем в нем элемент (режим) с названием ConfigurationType
					XElement configurationType = configuration.Elements().SingleOrDefault(x => x.Name == ConfigurationType);
					// если есть такой элемент
					if (configurationType != null)
					{
						XElement parameterxml = configurationType.Elements().SingleOrDefault(x => x.Name == parameter);
						if (parameterxml != null)
						{
							return parameterxml.Value;
						}
					}
				}
			}
			return null;
		}

		public XmlSettingsProgram()
		{
		}
	}
}
