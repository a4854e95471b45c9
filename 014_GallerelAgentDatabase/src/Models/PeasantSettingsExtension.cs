/*
 * Filters a settings list, lazily, to the entries whose Enabled flag is true; a null list throws
 * ArgumentNullException at once.
 */
using Gallerel.Agent.Database.Settings.Database;

namespace Gallerel.Agent.Database.Models
{
    public static class PeasantSettingsExtension
    {
        public static IEnumerable<T> WhereEnabled<T>(this List<T> peasantSettings) where T : IPeasantSettings
        {
            if (peasantSettings is null)
            {
                throw new ArgumentNullException(nameof(peasantSettings));
            }

            return peasantSettings.Where(ps => ps.Enabled);
        }
    }
}
