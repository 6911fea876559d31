// Stand-in for WMI and the laptop firmware behind it, with only the members that
// Talk2Wmi uses. The device is the folder named by WMI_STANDIN_DIR: a method call
// with Data writes it to a file named after the method, a call returns the value
// that file holds (0 where there is none), and a file named after an event class
// raises that event once, with the "Name=Value" lines of the file as its properties.
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace System.Management
{
    static class Device
    {
        public static string Folder()
        {
            string dir = Environment.GetEnvironmentVariable("WMI_STANDIN_DIR");
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                throw new DirectoryNotFoundException("No WMI device at '" + dir + "'");
            }
            return dir;
        }
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class PropertyDataCollection
    {
        readonly Dictionary<string, PropertyData> values = new Dictionary<string, PropertyData>();

        public PropertyData this[string name]
        {
            get
            {
                if (!values.TryGetValue(name, out PropertyData data))
                {
                    values[name] = data = new PropertyData();
                }
                return data;
            }
        }
    }

    public class ManagementBaseObject
    {
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();

        public object this[string name]
        {
            get { return Properties[name].Value; }
            set { Properties[name].Value = value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        readonly string folder;

        /// <summary>
        /// This stub ignores scope, path and options, while the real ManagementObject binds to the
        /// WMI object the path names.
        /// </summary>
        public ManagementObject(string scope, string path, object options)
        {
            folder = Device.Folder();
        }

        /// <summary>
        /// Returns an empty object for any method name, while the real call returns the method's
        /// declared input parameters.
        /// </summary>
        public ManagementBaseObject GetMethodParameters(string name)
        {
            return new ManagementBaseObject();
        }

        public ManagementBaseObject InvokeMethod(string name, ManagementBaseObject inParams, object options)
        {
            string file = Path.Combine(folder, name);
            if (inParams != null)
            {
                File.WriteAllText(file, Convert.ToString(inParams["Data"]));
            }
            ManagementBaseObject outParams = new ManagementBaseObject();
            outParams["Data"] = File.Exists(file) ? Convert.ToUInt32(File.ReadAllText(file).Trim()) : 0u;
            return outParams;
        }
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
        }

        public void Connect()
        {
            Device.Folder();
        }
    }

    public class WqlEventQuery
    {
        /// <summary>
        /// Takes only the last space-separated word as the event class and does no WQL parsing.
        /// </summary>
        public WqlEventQuery(string queryOrEventClassName)
        {
            string[] words = queryOrEventClassName.Split(' ');
            EventClassName = words[words.Length - 1];
        }

        public string EventClassName { get; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        public ManagementBaseObject NewEvent { get; internal set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher
    {
        readonly WqlEventQuery query;
        Timer timer;

        public event EventArrivedEventHandler EventArrived;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            this.query = query;
        }

        public ManagementEventWatcher(ManagementScope scope, WqlEventQuery query) : this(query)
        {
        }

        // Like WMI's, a new Start cancels the subscription that is running.
        public void Start()
        {
            Stop();
            timer = new Timer(Poll, null, 100, 100);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        void Poll(object state)
        {
            string dir = Environment.GetEnvironmentVariable("WMI_STANDIN_DIR");
            string file = Path.Combine(dir ?? "", query.EventClassName);
            ManagementBaseObject newEvent = new ManagementBaseObject();
            lock (query)
            {
                if (string.IsNullOrEmpty(dir) || !File.Exists(file))
                {
                    return;
                }
                foreach (string line in File.ReadAllLines(file))
                {
                    int split = line.IndexOf('=');
                    if (split > 0)
                    {
                        newEvent[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                    }
                }
                File.Delete(file);
            }
            EventArrived?.Invoke(this, new EventArrivedEventArgs { NewEvent = newEvent });
        }
    }
}
