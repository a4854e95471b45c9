/*
 * Holds settings: a version string plus lists of Active Directory users, Active Directory groups
 * and customers. New returns an instance with version "2.2" and three empty lists. Callers can
 * therefore add entries straight away, without checking for null.
 */
using System.Collections.Generic;

namespace Gallerel.UpdateClient.Models
{
    public class SettingsModel
    {
        public string Version { get; set; }
        public List<Settings.ActiveDirectoryUser> ActiveDirectoryUsers { get; set; }
        public List<Settings.ActiveDirectoryGroup> ActiveDirectoryGroups { get; set; }
        public List<Settings.Customer> Customers { get; set; }

        public static SettingsModel New()
        {
            var settingsModel = new SettingsModel();
            settingsModel.Version = "2.2";
            settingsModel.ActiveDirectoryUsers = new List<Settings.ActiveDirectoryUser>();
            settingsModel.ActiveDirectoryGroups = new List<Settings.ActiveDirectoryGroup>(); 
            settingsModel.Customers = new List<Settings.Customer>();

            return settingsModel;
        }
    }
}
