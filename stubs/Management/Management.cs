// Stand-in for WMI's System.Management client types, over the in-memory WmiRepository.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ObjectGetOptions { }

    public class InvokeMethodOptions { }

    /// <summary>
    /// An instance's or a method's named values.
    /// </summary>
    public class ManagementBaseObject
    {
        internal readonly string ClassName;
        internal readonly Dictionary<string, object> Properties;

        internal ManagementBaseObject(string className, Dictionary<string, object> properties)
        {
            ClassName = className;
            Properties = properties;
        }

        public object this[string propertyName]
        {
            get
            {
                if (!Properties.TryGetValue(propertyName, out object value))
                    throw new ManagementException("Not found: " + propertyName);
                return value;
            }
            set { Properties[propertyName] = value; }
        }
    }

    /// <summary>
    /// A live instance of the repository: reads and method calls act on its current state.
    /// </summary>
    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className, Dictionary<string, object> properties) : base(className, properties) { }

        private ManagementObject(ManagementObject bound) : base(bound.ClassName, bound.Properties) { }

        /// <summary>
        /// Binds to the instance at path, written as Class.Key='value' where a backslash or a quote
        /// in the value is escaped by a backslash, in the scope's namespace.
        /// </summary>
        public ManagementObject(string scope, string path, ObjectGetOptions options) : this(WmiRepository.Bind(scope, path)) { }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject("__PARAMETERS", new Dictionary<string, object>());
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            return WmiRepository.Invoke(this, methodName, inParameters);
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count => objects.Count;

        public IEnumerator GetEnumerator() => objects.GetEnumerator();

        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string scope;
        private readonly string query;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = scope;
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(WmiRepository.Select(scope, query));
        }

        public void Dispose() { }
    }
}
