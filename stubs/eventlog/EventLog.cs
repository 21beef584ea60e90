// Stand-in for the Windows event log reader (System.Diagnostics.Eventing.Reader), which Mono lacks.
// Compiled into 006_PCAgent when not building on Windows; only the members PrintLogService calls.
// Events are read in Windows' event XML form (<Event> elements, any nesting) from the file, or every
// *.xml file of the folder, named by EVENTLOG_DATA. A query is evaluated for the conditions
// PrintLogService writes: EventID, the @SystemTime range, one UserData item value
// (UserData[Item[(Name = value)]]), and @ProcessID / @ThreadID. Properties are the values of the
// event's UserData item, in document order.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1,
        FilePath = 2
    }

    public class EventLogConfiguration
    {
        public string LogName { get; }
        public bool IsEnabled { get; set; } = true;

        public EventLogConfiguration(string logName)
        {
            LogName = logName;
        }

        /// <summary>
        /// The body is empty, so a changed IsEnabled is not stored anywhere. Windows' SaveChanges
        /// writes the configuration to the event log service.
        /// </summary>
        public void SaveChanges()
        {
        }
    }

    public class EventLogQuery
    {
        public string Path { get; }
        public PathType PathType { get; }
        public string Query { get; }

        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            PathType = pathType;
            Query = query;
        }
    }

    public class EventProperty
    {
        public object Value { get; internal set; }
    }

    public class EventRecord
    {
        private readonly XElement xml;

        internal EventRecord(XElement eventXml)
        {
            xml = eventXml;
            // Every property value here is the element's text as a string. Windows gives values of
            // the types the event's template declares, such as integers.
            Properties = UserDataItem?.Elements().Select(e => new EventProperty { Value = e.Value }).ToList() ?? new List<EventProperty>();
        }

        public IList<EventProperty> Properties { get; }
        public int Id { get { return int.Parse(System("EventID").Value); } }
        public int? ProcessId { get { return (int?)Execution?.Attribute("ProcessID"); } }
        public int? ThreadId { get { return (int?)Execution?.Attribute("ThreadID"); } }
        public string MachineName { get { return System("Computer")?.Value; } }
        public DateTime? TimeCreated { get { return SystemTime; } }

        public SecurityIdentifier UserId
        {
            get
            {
                string sid = (string)System("Security")?.Attribute("UserID");
                return sid == null ? null : new SecurityIdentifier(sid);
            }
        }

        public string ToXml()
        {
            return xml.ToString(SaveOptions.DisableFormatting);
        }

        internal XElement UserDataItem { get { return xml.Elements().FirstOrDefault(e => e.Name.LocalName == "UserData")?.Elements().FirstOrDefault(); } }

        internal DateTime? SystemTime
        {
            get
            {
                string time = (string)System("TimeCreated")?.Attribute("SystemTime");
                return time == null ? (DateTime?)null : DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal).ToLocalTime();
            }
        }

        private XElement Execution { get { return System("Execution"); } }

        private XElement System(string name)
        {
            return xml.Elements().FirstOrDefault(e => e.Name.LocalName == "System")?.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }
    }

    public class EventLogReader : IDisposable
    {
        private readonly Queue<EventRecord> found;

        /// <summary>
        /// The query's Path and PathType are ignored, and events come only from EVENTLOG_DATA.
        /// Windows reads the named log or file.
        /// </summary>
        public EventLogReader(EventLogQuery eventQuery)
        {
            found = new Queue<EventRecord>(ReadEvents().Where(e => Matches(e, eventQuery.Query)));
        }

        public EventRecord ReadEvent()
        {
            return found.Count > 0 ? found.Dequeue() : null;
        }

        public void Dispose()
        {
        }

        private static IEnumerable<EventRecord> ReadEvents()
        {
            string data = Environment.GetEnvironmentVariable("EVENTLOG_DATA");
            IEnumerable<string> files = string.IsNullOrEmpty(data) ? new string[0]
                : Directory.Exists(data) ? Directory.GetFiles(data, "*.xml").OrderBy(f => f)
                : File.Exists(data) ? new[] { data } : new string[0];
            return files.SelectMany(f => XDocument.Load(f).Descendants().Where(e => e.Name.LocalName == "Event"))
                        .Select(e => new EventRecord(e)).ToList();
        }

        /// <summary>
        /// Parts of the query that none of the patterns below recognise are ignored, so they let
        /// every event through. Windows applies the full XPath filter and rejects a query it cannot
        /// parse.
        /// </summary>
        private static bool Matches(EventRecord record, string query)
        {
            Match id = Regex.Match(query, @"EventID\s*=\s*(\d+)");
            if (id.Success && record.Id != int.Parse(id.Groups[1].Value))
            {
                return false;
            }
            foreach (Match range in Regex.Matches(query, @"@SystemTime\s*(>=|<=)\s*'([^']+)'"))
            {
                DateTime bound = DateTime.Parse(range.Groups[2].Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                DateTime? time = record.SystemTime?.ToUniversalTime();
                if (time == null || (range.Groups[1].Value == ">=" ? time < bound : time > bound))
                {
                    return false;
                }
            }
            Match item = Regex.Match(query, @"UserData\[(\w+)\[\((\w+)\s*=\s*([^)\]]+)\)\]\]");
            if (item.Success)
            {
                XElement data = record.UserDataItem;
                XElement value = data?.Elements().FirstOrDefault(e => e.Name.LocalName == item.Groups[2].Value);
                if (data == null || data.Name.LocalName != item.Groups[1].Value || value?.Value.Trim() != item.Groups[3].Value.Trim())
                {
                    return false;
                }
            }
            Match process = Regex.Match(query, @"@ProcessID\s*=\s*(\d+)");
            Match thread = Regex.Match(query, @"@ThreadID\s*=\s*(\d+)");
            return (!process.Success || record.ProcessId == int.Parse(process.Groups[1].Value))
                && (!thread.Success || record.ThreadId == int.Parse(thread.Groups[1].Value));
        }
    }
}
