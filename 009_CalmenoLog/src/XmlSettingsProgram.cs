/*
 * A single XML settings file under the user's ApplicationData folder is read and written here. Its
 * root element holds one child per configuration type, and each child holds parameter elements
 * whose text is the value. Every method rebuilds the path, loads the whole file and, for writes,
 * saves the whole tree back, so nothing is cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Windows.Media.Animation;
namespace Calmeno.Log
{
    public class XmlSettingsProgram
    {
        /// <summary>
        /// The parameters are read as name/value pairs. For example, ("Window", "Width", "800",
        /// "Height", "600") produces
        /// &lt;Window&gt;&lt;Width&gt;800&lt;/Width&gt;&lt;Height&gt;600&lt;/Height&gt;&lt;/Window&gt;,
        /// reusing elements that already exist.
        /// </summary>
        public static void WriteParameters(string ConfigurationType, params string[] parameters)
        {
            string folderEditor = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalmenoEditor";
            if (!Directory.Exists(folderEditor)) Directory.CreateDirectory(folderEditor);
            string configurationFile = folderEditor + "\\CalmenoEditorSettings.xml";
            XElement main;
            if (!File.Exists(configurationFile))
            {
                // The handle from File.Create is closed before Save writes an empty Configuration
                // root, so the Load below always finds a parseable document.
                File.Create(configurationFile).Close();
                main = new XElement("Configuration");
                main.Save(configurationFile);
            }
            XElement xmlTree = XElement.Load(configurationFile);

            // SingleOrDefault throws if two siblings share this name. Converting the string to an
            // XName throws if it is not a valid XML name.
            XElement curConfigurationType = xmlTree.Elements().SingleOrDefault(x => x.Name == ConfigurationType);
            if (curConfigurationType == null)
            {
                curConfigurationType = new XElement(ConfigurationType);
                xmlTree.Add(curConfigurationType);
            }
            // With fewer than two entries, no parameter is written, but a newly created type
            // element is still saved.
            if (parameters.Length >= 2)
            {
                for (int i = 0; i < parameters.Length; i += 2)
                {
                    if (parameters[i] != null)
                    {
                        XElement param = curConfigurationType.Elements().SingleOrDefault(x => x.Name == parameters[i]);
                        if (param == null)
                        {
                            param = new XElement(parameters[i]);
                            curConfigurationType.Add(param);
                        }
                        string value = parameters[i + 1];
                        // A null value leaves an existing element's text unchanged, and a newly
                        // added element stays empty.
                        if (value != null) param.Value = parameters[i + 1];
                    }
                }
            }

            xmlTree.Save(configurationFile);

        }

        /// <summary>
        /// Only checks that the file exists, without reading or validating its XML.
        /// </summary>
        public static bool ExistsFile()
        {
            string folderEditor = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalmenoEditor";
            if (Directory.Exists(folderEditor))
            {

                string configurationFile = folderEditor + "\\CalmenoEditorSettings.xml";
                if (File.Exists(configurationFile))
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Each listed parameter element is removed, and names that are not found are skipped.
        /// Nothing happens if the folder or file is missing, but an existing file is saved even
        /// when the type is absent.
        /// </summary>
        public static void RemoveParameter(string ConfigurationType, params string[] parameters)
        {
            string folderEditor = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalmenoEditor";
            if (Directory.Exists(folderEditor))
            {

                string configurationFile = folderEditor + "\\CalmenoEditorSettings.xml";

                if (File.Exists(configurationFile))
                {

                    XElement xmlTree = XElement.Load(configurationFile);

                    XElement curConfigurationType = xmlTree.Elements().SingleOrDefault(x => x.Name == ConfigurationType);

                    if (curConfigurationType != null)
                    {
                        for (int i = 0; i < parameters.Length; i++)
                        {
                            XElement param = curConfigurationType.Elements().SingleOrDefault(x => x.Name == parameters[i]);
                            if (param != null)
                            {
                                param.Remove();
                            }
                        }
                    }
                    xmlTree.Save(configurationFile);
                }
            }


        }

        /// <summary>
        /// Returns the element text as a string boxed in object: an empty element gives "". Null
        /// means the folder, file, type or parameter was not found.
        /// </summary>
        public static object GetValueParameter(string ConfigurationType, string parameter)
        {
            string folderEditor = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CalmenoEditor";
            if (Directory.Exists(folderEditor))
            {
                string configurationFile = folderEditor + "\\CalmenoEditorSettings.xml";

                if (File.Exists(configurationFile))
                {

                    XElement xmlTree = XElement.Load(configurationFile);

                    XElement curConfigurationType = xmlTree.Elements().SingleOrDefault(x => x.Name == ConfigurationType);

                    if (curConfigurationType != null)
                    {
                        XElement param = curConfigurationType.Elements().SingleOrDefault(x => x.Name == parameter);

                        if (param != null)
                        {
                            return param.Value;
                        }

                    }
                }
            }
            return null;
        }

    }
}
