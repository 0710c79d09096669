// Stand-in for the Android platform (see Phone.cs): the app's resources at run time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace AndroidStandIn
{
    /// <summary>
    /// The ids of the app's Resource class with the files and values of its Resources folder.
    /// </summary>
    internal class ResourceTable
    {
        private readonly string folder;
        private readonly Dictionary<int, (string Kind, string Name)> byId = new Dictionary<int, (string, string)>();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ResourceTable(Assembly app, string folder)
        {
            this.folder = folder;
            var resource = app.GetTypes().Single(type => type.Name == "Resource" && type.GetNestedType("Layout") != null);
            foreach (var kind in resource.GetNestedTypes())
            {
                foreach (var field in kind.GetFields().Where(field => field.IsLiteral))
                {
                    byId[(int)field.GetValue(null)] = (kind.Name, field.Name);
                }
            }
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "values"), "*.xml"))
            {
                foreach (var element in XDocument.Load(file).Root.Elements())
                {
                    string value = element.Value.Trim();
                    if (value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
                    {
                        value = value.Substring(1, value.Length - 2);
                    }
                    values[element.Name.LocalName + "/" + (string)element.Attribute("name")] = element.Name.LocalName == "color"
                        ? Android.Graphics.Color.ParseColor(value).ToString()
                        : value.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
                }
            }
        }

        public string Name(int id) => byId.TryGetValue(id, out var entry) ? entry.Name : null;

        /// <summary>
        /// The id that "@+id/name", "@id/name" or "@string/name" stands for; null for none.
        /// </summary>
        public int? Id(string reference)
        {
            var parts = reference.TrimStart('@', '+').Split('/');
            var found = byId.Where(entry => entry.Value.Kind.Equals(parts[0], StringComparison.OrdinalIgnoreCase) && entry.Value.Name == parts[1]).ToList();
            return found.Count == 1 ? found[0].Key : (int?)null;
        }

        /// <summary>
        /// A string or colour resource as Resources.GetString gives it.
        /// </summary>
        public string Value(int id)
        {
            if (byId.TryGetValue(id, out var entry) && values.TryGetValue(entry.Kind.ToLowerInvariant() + "/" + entry.Name, out var value))
            {
                return value;
            }
            throw new InvalidOperationException($"Resources$NotFoundException: String resource ID #0x{id:x}");
        }

        /// <summary>
        /// A text attribute: "@string/name" is looked up, anything else is the text itself.
        /// </summary>
        public string Text(string attribute) =>
            attribute != null && attribute.StartsWith("@string/") ? Value(Id(attribute).Value) : attribute;

        /// <summary>
        /// The XML file of a layout or menu.
        /// </summary>
        public string File(int id)
        {
            var entry = byId[id];
            return Path.Combine(folder, entry.Kind.ToLowerInvariant(), entry.Name + ".xml");
        }
    }
}
