/*
 * Binds the root-level MsmqTransactional settings section to a single flag that defaults to false.
 */
namespace Gallerel.WebAPICore.SettingModels;
using Gallerel.Libraries.SettingsProtection;

[SettingsSection("MsmqTransactional", Order = 230, RootObject = true)]
public class MsmqTransactionalSettingsModel
{
    public bool MsmqTransactional { get; set; } = false;
}
