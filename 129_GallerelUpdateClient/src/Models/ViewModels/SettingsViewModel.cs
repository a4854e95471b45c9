/*
 * Carries the Active Directory user and group lists to a settings view.
 */
using System.Collections.Generic;

namespace Gallerel.UpdateClient.Models.ViewModels
{
    public class SettingsViewModel
    {
        public List<Settings.ActiveDirectoryUser> ActiveDirectoryUsers { get; set; }
        public List<Settings.ActiveDirectoryGroup> ActiveDirectoryGroups { get; set; }
    }
}
