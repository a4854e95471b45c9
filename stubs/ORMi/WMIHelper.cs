// Stand-in for ORMi's WMIHelper (ORMi is not served here): runs the WQL through System.Management
// and maps each row onto T by its WMIProperty names; WMI itself exists only on Windows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading.Tasks;

namespace ORMi
{
    public class WMIHelper
    {
        private readonly ManagementScope _scope;

        public WMIHelper(string scope, string hostname, AuthenticationLevel authenticationLevel)
            : this(scope, hostname, null, null, authenticationLevel)
        {
        }

        public WMIHelper(string scope, string hostname, string username, string password, AuthenticationLevel authenticationLevel)
        {
            var options = new ConnectionOptions { Authentication = authenticationLevel };
            if (!string.IsNullOrEmpty(username))
            {
                options.Username = username;
                options.Password = password;
            }
            _scope = new ManagementScope($@"\\{hostname}\{scope}", options);
        }

        public Task<IEnumerable<T>> QueryAsync<T>(string query) where T : new()
        {
            return Task.Run(() => Query<T>(query));
        }

        /// <summary>Reads every instance of T's WMIClass with the properties T maps.</summary>
        public Task<IEnumerable<T>> QueryAsync<T>() where T : new()
        {
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetCustomAttribute<WMIIgnoreAttribute>() == null)
                .Select(p => p.GetCustomAttribute<WMIPropertyAttribute>()?.Name ?? p.Name);
            var wmiClass = typeof(T).GetCustomAttribute<WMIClassAttribute>()?.Name ?? typeof(T).Name;
            return QueryAsync<T>($"SELECT {string.Join(",", properties)} FROM {wmiClass}");
        }

        public IEnumerable<T> Query<T>(string query) where T : new()
        {
            _scope.Connect();
            using var searcher = new ManagementObjectSearcher(_scope, new ObjectQuery(query));
            var result = new List<T>();
            foreach (ManagementBaseObject row in searcher.Get())
            {
                result.Add(Map<T>(row));
            }
            return result;
        }

        private static T Map<T>(ManagementBaseObject row) where T : new()
        {
            var item = new T();
            var names = new HashSet<string>(row.Properties.Cast<PropertyData>().Select(p => p.Name), StringComparer.OrdinalIgnoreCase);
            foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
            {
                if (property.GetCustomAttribute<WMIIgnoreAttribute>() != null)
                {
                    continue;
                }
                var name = property.GetCustomAttribute<WMIPropertyAttribute>()?.Name ?? property.Name;
                if (!names.Contains(name) || row[name] == null)
                {
                    continue;
                }
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var value = row[name];
                if (type == typeof(DateTime) && value is string dmtf)
                {
                    value = ManagementDateTimeConverter.ToDateTime(dmtf);
                }

                property.SetValue(item, type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type));
            }
            return item;
        }
    }
}
