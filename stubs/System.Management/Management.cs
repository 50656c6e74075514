// Stand-in for Windows WMI's System.Management, which Mono cannot serve (its searcher throws
// NotImplementedException). It answers "SELECT * FROM Win32_PnPEntity" from a device list: the
// text file named by CAN_WMI_DEVICES, one device caption a line, each line one object whose
// "Caption" is that text. With the variable unset or the file missing it answers no devices.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        internal ManagementBaseObject(string caption)
        {
            properties["Caption"] = caption;
        }

        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!properties.TryGetValue(propertyName, out value))
                {
                    throw new ManagementException("Not found: " + propertyName);
                }
                return value;
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string caption) : base(caption) { }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementObject> objects;
            private int index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> objects)
            {
                this.objects = objects;
            }

            public ManagementBaseObject Current
            {
                get { return objects[index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return ++index < objects.Count;
            }

            public void Reset()
            {
                index = -1;
            }

            public void Dispose()
            {
            }
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // The scope is ignored and the query is only searched for the class name, so any WHERE
            // clause or property list is dropped and each device has only Caption, where WMI
            // parses and runs the whole query.
            if (query.IndexOf("Win32_PnPEntity", StringComparison.OrdinalIgnoreCase) == -1)
            {
                throw new ManagementException("Invalid class: " + query);
            }
            List<ManagementObject> found = new List<ManagementObject>();
            string listPath = Environment.GetEnvironmentVariable("CAN_WMI_DEVICES");
            if (!string.IsNullOrEmpty(listPath) && File.Exists(listPath))
            {
                foreach (string line in File.ReadAllLines(listPath))
                {
                    if (line.Trim() != "")
                    {
                        found.Add(new ManagementObject(line.Trim()));
                    }
                }
            }
            return new ManagementObjectCollection(found);
        }
    }
}
