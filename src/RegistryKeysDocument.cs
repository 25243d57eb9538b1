/*
 * Reads the registry entries of an installer from XML and rewrites them in place against the
 * installer's properties. DeserializeString fills RegistryEntry and RegistryItem objects from the
 * XML. ProcessProperties must then be called before the entries are used, so that their [Name]
 * references are expanded.
 */
using System.IO;
using System.Xml.Serialization;

namespace DevExpress.Package.Installer {
    /// <summary>
    /// The registry entries that an installer writes or removes, read from an XML document whose
    /// keys, item names and item values may refer to the installer's properties as [Name].
    /// </summary>
    public class RegistryKeysDocument {
        public RegistryEntry[] RegistryKeys { get; set; }

        public static RegistryKeysDocument DeserializeString(string document) {
            using(StringReader reader = new StringReader(document))
                return (RegistryKeysDocument)new XmlSerializer(typeof(RegistryKeysDocument)).Deserialize(reader);
        }

        public void ProcessProperties(VSExtensionManagerInstallerBase installer) {
            Properties properties = installer.Properties;
            // Only Key, item Name and item Value are expanded; RootKey and Type keep the text and
            // kind read from XML. For example, with a property Version holding 24.1, the Key
            // "Software\[Version]" becomes "Software\24.1".
            foreach(RegistryEntry entry in RegistryKeys) {
                entry.Key = properties.Process(entry.Key);
                if(entry.RegistryItems != null)
                    foreach(RegistryItem item in entry.RegistryItems) {
                        // Process returns null for null, so an attribute missing from the XML
                        // stays null rather than becoming empty.
                        item.Name = properties.Process(item.Name);
                        item.Value = properties.Process(item.Value);
                    }
            }
        }
    }

    public class RegistryEntry {
        [XmlAttribute]
        public string RootKey { get; set; }
        [XmlAttribute]
        public string Key { get; set; }
        public RegistryItem[] RegistryItems { get; set; }
    }

    public class RegistryItem {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
        [XmlAttribute]
        public RegistryItemKind Type { get; set; }
    }
}
