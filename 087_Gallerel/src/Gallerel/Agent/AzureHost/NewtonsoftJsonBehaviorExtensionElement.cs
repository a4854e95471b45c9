/*
 * Exposes NewtonsoftJsonBehavior as a WCF behavior extension element so configuration can name it;
 * CreateBehavior builds the behavior with JSON as the default outgoing format.
 */
using System;
using System.ServiceModel.Configuration;
using System.ServiceModel.Web;
using Gallerel.Libraries.Contracts.Formatters;

namespace Gallerel.Agent.AzureHost
{
    public class NewtonsoftJsonBehaviorExtensionElement : BehaviorExtensionElement
    {
        #region Overriden Methods

        public override Type BehaviorType => typeof(NewtonsoftJsonBehavior);

        protected override object CreateBehavior()
        {
            var behavior = new NewtonsoftJsonBehavior();

            // Requests and responses that give no explicit format default to JSON.
            behavior.DefaultOutgoingRequestFormat = WebMessageFormat.Json;
            behavior.DefaultOutgoingResponseFormat = WebMessageFormat.Json;

            return behavior;
        }

        #endregion
    }
}
