using System.Collections.Generic;
using System.Net;

using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Azure.Models.VirtualMachines;

namespace Gallerel.Libraries.Azure.Managers
{
    /// <summary>
    /// Virtual Machines Manager
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.Azure.Managers.Base._BaseResourceManager" />
    public class VirtualMachinesManager : _BaseResourceManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualMachinesManager"/> class.
        /// </summary>
        /// <param name="azureConnectionManager">The azure connection manager.</param>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="resourceGroup">The resource group.</param>
        /// <param name="subscriptionName">Name of the subscription.</param>
        public VirtualMachinesManager(IAzureApiConnection azureConnectionManager, string subscriptionId, string? resourceGroup, string? subscriptionName) : base(azureConnectionManager, subscriptionId, resourceGroup, subscriptionName)
        {
        }

        /// <summary>
        /// Get a specific Virtual Machine.
        /// </summary>
        /// <param name="vmName">Name of the vm.</param>
        /// <returns></returns>
        public VirtualMachine? Get(string vmName)
        {
            // Uses the subscription and resource group fixed at construction; when the manager was
            // built with a null resource group, the group segment of the path is empty.
            return Get<VirtualMachine>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Compute/virtualMachines/{vmName}", apiVersion: ApiVersion.V_2022_08_01);
        }

        /// <summary>
        /// Get all Virtual Machines.
        /// </summary>
        /// <returns></returns>
        public List<VirtualMachine> GetAll()
        {
            // Covers only the one resource group held by this manager, not the whole subscription.
            return GetList<VirtualMachine>($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Compute/virtualMachines", apiVersion: ApiVersion.V_2022_08_01);
        }

        /// <summary>
        /// Restart a specific virtual machine.
        /// </summary>
        /// <param name="vmName">Name of the vm.</param>
        /// <returns></returns>
        public bool Restart(string vmName)
        {
            // True for a 200 OK reply or an accepted-but-pending 202 reply.
            return _azureApiConnection.Managment.HttpPost($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Compute/virtualMachines/{vmName}/restart", ApiVersion.V_2022_08_01).StatusCode is HttpStatusCode.OK or HttpStatusCode.Accepted;
        }

        /// <summary>
        /// Start a specific virtual machine.
        /// </summary>
        /// <param name="vmName">Name of the vm.</param>
        public bool Start(string vmName)
        {
            // Same status rule as Restart: 200 OK or an asynchronous 202 accept returns true.
            return _azureApiConnection.Managment.HttpPost($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Compute/virtualMachines/{vmName}/start", ApiVersion.V_2022_08_01).StatusCode is HttpStatusCode.OK or HttpStatusCode.Accepted;
        }

        /// <summary>
        /// Power off a specific virtual machine.
        /// </summary>
        /// <param name="vmName">Name of the vm.</param>
        /// <returns></returns>
        public bool PowerOff(string vmName)
        {
            // Power off stops the guest but keeps the machine allocated; as with the other
            // actions, 200 OK or 202 Accepted counts as success.
            return _azureApiConnection.Managment.HttpPost($"subscriptions/{_subscriptionId}/resourceGroups/{_resourceGroupName}/providers/Microsoft.Compute/virtualMachines/{vmName}/powerOff", ApiVersion.V_2022_08_01).StatusCode is HttpStatusCode.OK or HttpStatusCode.Accepted;
        }
    }
}
