#pragma warning disable 1591

namespace PriroRo.Pdf.Converter.Registration {
    
    
    /// <summary>
    /// RegistrationService
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Registration.IRegistrationService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IRegistrationService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRegistrationService/Activate", ReplyAction="http://tempuri.org/IRegistrationService/ActivateResponse")]
        byte[] Activate(string eMail, string RegistrationCode, string HardwareID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRegistrationService/Activate4", ReplyAction="http://tempuri.org/IRegistrationService/Activate4Response")]
        byte[] Activate4(string eMail, string RegistrationCode, string HardwareID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRegistrationService/ReportError", ReplyAction="http://tempuri.org/IRegistrationService/ReportErrorResponse")]
        void ReportError(string Error);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRegistrationService/ActivateNetworkServer", ReplyAction="http://tempuri.org/IRegistrationService/ActivateNetworkServerResponse")]
        byte[] ActivateNetworkServer(string RegistrationCode, string HardwareID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRegistrationService/ActivateNetworkClient", ReplyAction="http://tempuri.org/IRegistrationService/ActivateNetworkClientResponse")]
        byte[] ActivateNetworkClient(string RegistrationCode, string HardwareID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRegistrationService/ActivatePdfConverter", ReplyAction="http://tempuri.org/IRegistrationService/ActivatePdfConverterResponse")]
        byte[] ActivatePdfConverter(string RegistrationCode, string HardwareID);
    }
}

#pragma warning restore 1591
