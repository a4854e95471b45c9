/*
 * Makes a factory the instance provider of every endpoint in the host's channel dispatchers, so
 * WCF takes each service object from the factory instead of constructing one.
 * ApplyDispatchBehavior does the wiring when the host applies its behaviours; both GetInstance
 * overloads then call the factory, and ReleaseInstance does nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Gallerel.Libraries.Contracts.Helpers
{
    /// <summary>
    /// Lets a service host serve a ServiceApi that has no parameterless constructor: every call is
    /// handled by the object the factory returns.
    /// </summary>
    public class ServiceApiBehavior : IServiceBehavior, IInstanceProvider
    {
        /// <summary>
        /// Called each time WCF asks for an instance; how often that is follows the service's
        /// InstanceContextMode.
        /// </summary>
        private readonly Func<object> _serviceApiFactory;

        public ServiceApiBehavior(Func<object> serviceApiFactory)
        {
            _serviceApiFactory = serviceApiFactory;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                // Only a ChannelDispatcher exposes Endpoints; other dispatcher types are skipped.
                if (channelDispatcherBase is ChannelDispatcher channelDispatcher)
                {
                    foreach (var endpointDispatcher in channelDispatcher.Endpoints)
                    {
                        endpointDispatcher.DispatchRuntime.InstanceProvider = this;
                    }
                }
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public object GetInstance(InstanceContext instanceContext)
        {
            return _serviceApiFactory();
        }

        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            return _serviceApiFactory();
        }

        /// <summary>
        /// Empty, so instances are not disposed here even when they implement IDisposable.
        /// </summary>
        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
        }
    }
}
