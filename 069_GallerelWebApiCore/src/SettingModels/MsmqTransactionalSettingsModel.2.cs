/*
 * Binds one boolean flag from the MsmqTransactional settings section, registered at order 230 as a
 * root object.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.WebAPICore.SettingModels
{
    [SettingsSection("MsmqTransactional", Order = 230, RootObject = true)]
    public class MsmqTransactionalSettingsModel
    {
        public bool MsmqTransactional { get; set; }
    }
}
