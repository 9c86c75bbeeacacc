/*
 * Configuration section that holds the examples directory and the project file extension, which
 * default to examples and avs when a setting is absent.
 */
using System.Configuration;

namespace Calmeno.Editor.Configuration
{
    class EditorSettings : ConfigurationSection
    {
        private const string EXAMPLES_DIRECTORY = "ExamplesDirectory";
        private const string PROJECT_EXTENSION = "ProjectExtension";

        readonly ConfigurationPropertyCollection _propertyCollection;
        
        public EditorSettings()
        {
            // Properties returns this collection, so the indexer in the getters and setters
            // resolves names against these entries. Their defaults match the ones in the
            // attributes, so a name or default changed in one place has to be changed in the
            // other.
            _propertyCollection = new ConfigurationPropertyCollection
                                      {
                                          new ConfigurationProperty(EXAMPLES_DIRECTORY, typeof(string), "examples"),
                                          new ConfigurationProperty(PROJECT_EXTENSION, typeof(string), "avs")
                                      };
        }

        [ConfigurationProperty(EXAMPLES_DIRECTORY, DefaultValue = "examples")]
        public string ExamplesDirectory
        {
            get { return (string) this[EXAMPLES_DIRECTORY]; }
            set { this[EXAMPLES_DIRECTORY] = value; }
        }

        [ConfigurationProperty(PROJECT_EXTENSION, DefaultValue = "avs")]
        public string ProjectExtension
        {
            get { return (string) this[PROJECT_EXTENSION]; }
            set { this[PROJECT_EXTENSION] = value; }
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get { return _propertyCollection; }
        }
    }
}
