/*
 * The SOAP proxy of the upload server's windows client service, as a web reference makes it:
 * document/literal calls through System.Web.Services. Its data types are the UploadModels classes,
 * which carry the same fields.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using VelneLio.SharedClientRuntime.UploadModels;

namespace VelneLio.ClientLib.VelneLioWindowsClientCommunication {
    [WebServiceBinding(Name = "WindowsClientCommunicationServiceSoap", Namespace = Namespace)]
    public class WindowsClientCommunicationService : SoapHttpClientProtocol {
        public const string Namespace = "http://tempuri.org/";

        [SoapDocumentMethod(Namespace + "InitializeTransfer4", RequestNamespace = Namespace, ResponseNamespace = Namespace,
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public UploadTransferConfigurationResult InitializeTransfer4(UploadTransferConfiguration info) {
            return (UploadTransferConfigurationResult)Invoke("InitializeTransfer4", new object[] { info })[0];
        }

        [SoapDocumentMethod(Namespace + "TransferBytes2", RequestNamespace = Namespace, ResponseNamespace = Namespace,
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public UploadTransferBytesInformationResult TransferBytes2(UploadTransferBytesInformation info) {
            return (UploadTransferBytesInformationResult)Invoke("TransferBytes2", new object[] { info })[0];
        }
    }
}
