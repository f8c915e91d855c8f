using System;
using System.Security.Cryptography;
using System.ServiceModel;

namespace PriroRo.Pdf.Converter.Registration
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class RegistrationServiceClient : System.ServiceModel.ClientBase<IRegistrationService>, IRegistrationService
    {

        public RegistrationServiceClient() :
                base()
        {
        }

        public RegistrationServiceClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public RegistrationServiceClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public RegistrationServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public RegistrationServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public byte[] Activate(string eMail, string RegistrationCode, string HardwareID)
        {
            return base.Channel.Activate(eMail, RegistrationCode, HardwareID);
        }

        public byte[] Activate4(string eMail, string RegistrationCode, string HardwareID)
        {
            return base.Channel.Activate4(eMail, RegistrationCode, HardwareID);
        }

        public void ReportError(string Error)
        {
            base.Channel.ReportError(Error);
        }

        public byte[] ActivateNetworkServer(string RegistrationCode, string HardwareID)
        {
            return base.Channel.ActivateNetworkServer(RegistrationCode, HardwareID);
        }

        public byte[] ActivateNetworkClient(string RegistrationCode, string HardwareID)
        {
            return base.Channel.ActivateNetworkClient(RegistrationCode, HardwareID);
        }

        public byte[] ActivatePdfConverter(string RegistrationCode, string HardwareID)
        {
            return base.Channel.ActivatePdfConverter(RegistrationCode, HardwareID);
        }
    }
}
