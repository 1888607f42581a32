// Stand-in for WMI (System.Management), a Windows service that Mono does not implement.
// It holds only the members HydraDownloader calls, and answers the query
// "Select ... from Win32_Process Where ProcessId=<id>" from what Linux reports in /proc/<id>/stat.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ObjectQuery
    {
        public string QueryString;

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class ManagementObjectSearcher
    {
        private ObjectQuery query;

        public ManagementObjectSearcher(ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            Match match = Regex.Match(query.QueryString, @"from\s+Win32_Process\s+Where\s+ProcessId\s*=\s*(\d+)", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new NotSupportedException("Query not supported by the stand-in: " + query.QueryString);
            }
            List<ManagementObject> found = new List<ManagementObject>();
            string statFile = "/proc/" + match.Groups[1].Value + "/stat";
            if (File.Exists(statFile))
            {
                // pid (comm) state ppid ...: comm may hold spaces and parentheses, so read after the last ')'
                string stat = File.ReadAllText(statFile);
                string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                ManagementObject process = new ManagementObject();
                process.properties["ProcessId"] = uint.Parse(match.Groups[1].Value);
                process.properties["ParentProcessId"] = uint.Parse(fields[1]);
                found.Add(process);
            }
            return new ManagementObjectCollection(found);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        internal Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }
}
