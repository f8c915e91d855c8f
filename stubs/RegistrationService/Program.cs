// Replacement of the vendor's registration service, the licence server the PDF converter and the
// enterprise admin program activate against; it cannot be had, and a licence server here always
// refuses: every activation answers a fault, and error reports are written to the console.
//   mono RegistrationService.exe [http://localhost:5650/RegistrationService]
using System;
using System.ServiceModel;
using PriroRo.Pdf.Converter.Registration;

namespace RegistrationService
{
    public class RefusingRegistrationService : IRegistrationService
    {
        private static byte[] Refuse()
        {
            throw new FaultException("No licence can be issued here.", new FaultCode("CrmLicensingInvalidSerialNumber"));
        }

        public byte[] Activate(string eMail, string RegistrationCode, string HardwareID) { return Refuse(); }
        public byte[] Activate4(string eMail, string RegistrationCode, string HardwareID) { return Refuse(); }
        public byte[] ActivateNetworkServer(string RegistrationCode, string HardwareID) { return Refuse(); }
        public byte[] ActivateNetworkClient(string RegistrationCode, string HardwareID) { return Refuse(); }
        public byte[] ActivatePdfConverter(string RegistrationCode, string HardwareID) { return Refuse(); }

        public void ReportError(string Error)
        {
            Console.WriteLine(Error);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : "http://localhost:5650/RegistrationService";
            using (var host = new ServiceHost(typeof(RefusingRegistrationService), new Uri(address)))
            {
                host.AddServiceEndpoint(typeof(IRegistrationService), new BasicHttpBinding(), "");
                host.Open();
                Console.WriteLine("Registration service (refuses every activation) at " + address + "; Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
