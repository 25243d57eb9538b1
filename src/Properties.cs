using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace DevExpress.Package.Installer {
    /// <summary>
    /// A named value that an installer expands into registry keys and values.
    /// </summary>
    public class Property {
        public Property(string name, string value) {
            Name = name;
            Value = value;
        }
        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    /// <summary>
    /// The installer's properties by name; Process expands [Name] references to them.
    /// </summary>
    public class Properties : KeyedCollection<string, Property> {
        protected override string GetKeyForItem(Property item) {
            return item.Name;
        }
        public bool ContainsProperty(string name) {
            return Contains(name);
        }
        /// <summary>
        /// Replaces each [Name] with the value of the property Name; a name that is not held stays
        /// as written.
        /// </summary>
        public string Process(string value) {
            if(value == null)
                return null;
            return Regex.Replace(value, @"\[([^\[\]]+)\]", m => Contains(m.Groups[1].Value) ? this[m.Groups[1].Value].Value : m.Value);
        }
    }
}
