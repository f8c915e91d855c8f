using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace PriroRo.Organizer.ServiceLibrary
{
    /// <summary>
    /// Adds an error handler of the given type to every channel dispatcher of the service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ErrorBehaviorAttribute : Attribute, IServiceBehavior
    {
        private readonly Type errorHandlerType;

        public ErrorBehaviorAttribute(Type errorHandlerType)
        {
            this.errorHandlerType = errorHandlerType;
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            var errorHandler = (IErrorHandler)Activator.CreateInstance(errorHandlerType);
            foreach (ChannelDispatcherBase dispatcher in serviceHostBase.ChannelDispatchers)
                ((ChannelDispatcher)dispatcher).ErrorHandlers.Add(errorHandler);
        }
    }

    /// <summary>
    /// Sends the service's own faults, and the message of an unexpected exception (a missing file,
    /// an unreachable database), to the client as a fault.
    /// </summary>
    public class priroRoServiceErrorHandler : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var faultException = error as FaultException ?? new FaultException(error.Message);
            fault = Message.CreateMessage(version, faultException.CreateMessageFault(), faultException.Action);
        }
    }
}
