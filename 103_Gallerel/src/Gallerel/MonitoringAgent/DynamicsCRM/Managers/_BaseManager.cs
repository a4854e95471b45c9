/*
 * Shared base for the Dynamics CRM managers, holding the connection manager they send requests
 * through and an Office365 connection string built from its organization URI and credentials.
 */
namespace Gallerel.MonitoringAgent.DynamicsCRM.Managers
{
    internal abstract class _BaseManager
    {
        protected DynamicsCrmConnectionManager _dynamicsCrmManagerManager;
        protected string _connectionString;
        public _BaseManager(ref DynamicsCrmConnectionManager dynamicsCrmManagerManager)
        {
            this._dynamicsCrmManagerManager = dynamicsCrmManagerManager;
            // With a null connection manager the field is still stored, but _connectionString
            // stays null.
            if (dynamicsCrmManagerManager != null)
            {
                _connectionString = $"AuthType=Office365;Url={dynamicsCrmManagerManager.OrganizationUri};Username={dynamicsCrmManagerManager.Username};Password={dynamicsCrmManagerManager.Password};RequireNewInstance=True;";
            }
        }
    }
}
