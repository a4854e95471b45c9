/*
 * Kinds of exported items, numbered in blocks with gaps (1–10, 20–22, 30–33, 50–54, 70, 80–82), so
 * a new member can join a block without renumbering the others.
 */
namespace Gallerel.Libraries.Model.Parcels.Types // Required due to API and partial controller overlaps!
{
    public enum ParcelType
    {
        /// <summary>
        /// No member has the value 0, so default(ParcelType) matches no name and can be told apart
        /// from every real kind.
        /// </summary>
        Integrations=1,
        Services=2,
        MessageTypes=3,
        EndPoints=4,
        Systems=5,
        CustomFields=6,
        Contracts=7,
        CustomMetaDatas=8,
        Articles=9,
        Tags=10,
        Users=20,
        Roles=21,
        ActiveDirectoryGroups=22,
        LogViews = 30,
        SearchFields=31,
        LogStatusCodes=32,
        LogAgents=33,
        MonitorViews=50,
        MonitorAgents=51,
        Resources=52,
        Categories=53,
        Applications=54,
        Stylesheets=70,
        DisplayFieldConfigurations=80,
        TimeIntervals = 81,
        TimeIntervalConfigurations = 82
    }
}
