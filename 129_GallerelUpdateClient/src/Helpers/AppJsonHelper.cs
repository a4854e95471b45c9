/*
 * Reads the settings file once per instance into _customers, lets callers find and replace
 * installations in that list, and writes the whole list back only when Save is called. Each
 * instance holds its own copy, so another instance sees changes only after Save and a fresh read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gallerel.UpdateClient.Models;
using Gallerel.UpdateClient.Models.Settings;
using Newtonsoft.Json;

namespace Gallerel.UpdateClient.Helpers
{
    /// <summary>
    /// The customers and their installations, kept in the client's settings file (settings.json in its data folder).
    /// </summary>
    public class AppJsonHelper
    {
        private readonly string _path;
        /// <summary>
        /// Stays null until the first GetCustomers call; after that the file is not read again by
        /// this instance.
        /// </summary>
        private List<Customer> _customers;

        public AppJsonHelper(string dataFolder)
        {
            _path = Path.Combine(dataFolder, UpdaterConstants.AppConfigurationFile);
        }

        public List<Customer> GetCustomers()
        {
            if (_customers == null)
                _customers = File.Exists(_path) ? JsonConvert.DeserializeObject<List<Customer>>(File.ReadAllText(_path)) ?? new List<Customer>() : new List<Customer>();
            return _customers;
        }

        public Customer GetCustomer(string customerName)
        {
            // The name must match exactly, case included; of duplicate names, the first wins.
            return GetCustomers().FirstOrDefault(c => c.Name == customerName);
        }

        public Installation GetInstallation(string customerName, string environment)
        {
            return GetCustomer(customerName)?.Installations.FirstOrDefault(i => i.Environment == environment);
        }

        /// <summary>
        /// Replaces the customer's installation of the same environment, or adds it (and the customer).
        /// </summary>
        public void UpdateInstallation(Installation installation, string customerName)
        {
            var customer = GetCustomer(customerName);
            if (customer == null)
            {
                customer = new Customer { Name = customerName };
                GetCustomers().Add(customer);
            }

            // Drops every installation of the same environment and appends the new one, so
            // duplicates collapse to one and the replaced entry moves to the end.
            customer.Installations = customer.Installations.Where(i => i.Environment != installation.Environment).Concat(new[] { installation }).ToList();
        }

        public void Save()
        {
            // Creates the data folder first so the write also works when nothing has been saved
            // yet.
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonConvert.SerializeObject(GetCustomers(), Formatting.Indented));
        }
    }
}
