// Stand-in for WMI (System.Management), which Mono lacks. Compiled in place of the framework
// assembly when not building on Windows; only the members Program calls are here.
// It answers queries from the JSON file named by WMI_DATA_FILE, read at query time:
//   { "root\\cimv2": { "Win32_DiskDrive": [ { "DeviceID": "...", "Model": "..." } ] }, "root\\WMI": { ... } }
// An object's relative path is Class.DeviceID="value" (or its "__RELPATH" value). Association
// classes hold objects with "Antecedent" and "Dependent" relative paths, which
// "associators of {path} where AssocClass = Name" follows in both directions.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementScope
    {
        public string Path { get; }
        public ManagementScope(string path) { Path = path; }
    }

    public class ObjectQuery
    {
        public string QueryString { get; }
        public ObjectQuery(string query) { QueryString = query; }
    }

    public class ManagementPath
    {
        public string RelativePath { get; internal set; }
    }

    public class PropertyData
    {
        public string Name { get; internal set; }
        public object Value { get; internal set; }
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly Dictionary<string, PropertyData> items = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);
        internal void Add(string name, object value) { items[name] = new PropertyData { Name = name, Value = value }; }
        public PropertyData this[string name]
        {
            get
            {
                if (!items.TryGetValue(name, out PropertyData data)) throw new ManagementException("Not found");
                return data;
            }
        }
        public IEnumerator<PropertyData> GetEnumerator() { return items.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ManagementBaseObject
    {
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();
        public object this[string propertyName] { get { return Properties[propertyName].Value; } }
        public object GetPropertyValue(string propertyName) { return Properties[propertyName].Value; }
    }

    public class ManagementObject : ManagementBaseObject
    {
        public ManagementPath Path { get; } = new ManagementPath();

        internal static ManagementObject FromJson(string className, JObject json)
        {
            var obj = new ManagementObject();
            foreach (JProperty p in json.Properties())
            {
                obj.Properties.Add(p.Name, ToValue(p.Value));
            }
            obj.Path.RelativePath = json["__RELPATH"]?.ToString()
                ?? $"{className}.DeviceID=\"{json["DeviceID"]?.ToString().Replace(@"\", @"\\")}\"";
            return obj;
        }

        private static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                // Every JSON array becomes a byte[]. WMI returns an array of the property's own
                // CIM type.
                case JTokenType.Array: return token.Select(t => (byte)(long)t).ToArray();
                case JTokenType.Null: return null;
                default: return ((JValue)token).Value;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementBaseObject> objects;
        internal ManagementObjectCollection(IEnumerable<ManagementBaseObject> found) { objects = found.ToList(); }
        public int Count { get { return objects.Count; } }
        public IEnumerator<ManagementBaseObject> GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string scopePath;
        private readonly string query;

        public ManagementObjectSearcher(string queryString) : this(@"root\cimv2", queryString) { }
        public ManagementObjectSearcher(string scope, string queryString)
        {
            scopePath = scope;
            query = queryString;
        }
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) : this(scope.Path, query.QueryString) { }

        public ManagementObjectCollection Get()
        {
            JObject space = ReadNamespace();
            Match assoc = Regex.Match(query, @"^\s*associators\s+of\s+\{(.*)\}\s+where\s+AssocClass\s*=\s*(\w+)\s*$", RegexOptions.IgnoreCase);
            if (assoc.Success)
            {
                return new ManagementObjectCollection(Associators(space, assoc.Groups[1].Value, assoc.Groups[2].Value));
            }
            // Only these two query forms are understood. Other WQL, such as named columns or
            // conditions joined with and/or, throws here, though WMI would answer it.
            Match select = Regex.Match(query, @"^\s*select\s+\*\s+from\s+(\w+)(?:\s+where\s+(\w+)\s+(like|=)\s+[""'](.*)[""'])?\s*$", RegexOptions.IgnoreCase);
            if (!select.Success)
            {
                throw new ManagementException("Invalid query");
            }
            IEnumerable<ManagementObject> found = Instances(space, select.Groups[1].Value);
            if (select.Groups[2].Success)
            {
                string property = select.Groups[2].Value;
                string value = select.Groups[4].Value.Replace(@"\\", @"\");
                // A like pattern honours only %. WQL's LIKE also supports _ and [] wildcards.
                Regex pattern = select.Groups[3].Value.ToLower() == "like"
                    ? new Regex("^" + string.Join(".*", value.Split('%').Select(Regex.Escape)) + "$", RegexOptions.IgnoreCase)
                    : new Regex("^" + Regex.Escape(value) + "$", RegexOptions.IgnoreCase);
                found = found.Where(o => o.Properties.Any(p => p.Name.Equals(property, StringComparison.OrdinalIgnoreCase)
                                                            && p.Value != null && pattern.IsMatch(p.Value.ToString())));
            }
            return new ManagementObjectCollection(found);
        }

        private JObject ReadNamespace()
        {
            string file = Environment.GetEnvironmentVariable("WMI_DATA_FILE");
            // A missing data file or namespace yields no objects. WMI throws a ManagementException
            // for an invalid namespace.
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return new JObject();
            }
            // Any \\server\ prefix is stripped, so a remote scope reads the same local file
            // instead of querying that machine.
            string name = Regex.Replace(scopePath, @"^\\\\[^\\]+\\", "");
            JObject root = JObject.Parse(File.ReadAllText(file));
            return root.Properties().FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Value as JObject
                   ?? new JObject();
        }

        private static IEnumerable<ManagementObject> Instances(JObject space, string className)
        {
            JProperty cls = space.Properties().FirstOrDefault(p => p.Name.Equals(className, StringComparison.OrdinalIgnoreCase));
            // An unknown class yields an empty result here. WMI fails such a query with an
            // invalid-class ManagementException.
            return cls == null
                ? Enumerable.Empty<ManagementObject>()
                : cls.Value.Children<JObject>().Select(o => ManagementObject.FromJson(cls.Name, o)).ToList();
        }

        private static IEnumerable<ManagementBaseObject> Associators(JObject space, string relativePath, string assocClass)
        {
            var all = space.Properties().SelectMany(p => Instances(space, p.Name)).ToList();
            foreach (ManagementObject link in Instances(space, assocClass))
            {
                string other = link["Antecedent"]?.ToString() == relativePath ? link["Dependent"]?.ToString()
                             : link["Dependent"]?.ToString() == relativePath ? link["Antecedent"]?.ToString() : null;
                ManagementObject target = other == null ? null : all.FirstOrDefault(o => o.Path.RelativePath == other);
                if (target != null)
                {
                    yield return target;
                }
            }
        }

        public void Dispose() { }
    }
}
