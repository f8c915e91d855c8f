/*
 * WCF service contract of nine one-way operations. Each sends a single label, label group or
 * document to signal that it was added, deleted or updated.
 */
using System.ServiceModel;
using PriroRo.Organizer.Entities;

namespace PriroRo.Organizer.IDataAccess
{
    /// <summary>
    /// Same contract namespace as ISearch, so both contracts share one XML namespace on the wire.
    /// </summary>
    [ServiceContract(Namespace = "http://services.filing-suite.example/2011/01")]
    public interface ICallback
    {
        /// <summary>
        /// IsOneWay requires a void return, and the caller gets no reply or fault back, so it
        /// cannot tell whether the other side handled the call.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyLabelAdded(Label label);

        [OperationContract(IsOneWay = true)]
        void NotifyLabelDeleted(Label label);

        [OperationContract(IsOneWay = true)]
        void NotifyLabelUpdated(Label label);

        [OperationContract(IsOneWay = true)]
        void NotifyLabelGroupAdded(LabelGroup labelGroup);

        [OperationContract(IsOneWay = true)]
        void NotifyLabelGroupDeleted(LabelGroup labelGroup);

        [OperationContract(IsOneWay = true)]
        void NotifyLabelGroupUpdated(LabelGroup labelGroup);

        [OperationContract(IsOneWay = true)]
        void NotifyDocumentAdded(Document document);

        [OperationContract(IsOneWay = true)]
        void NotifyDocumentDeleted(Document document);

        [OperationContract(IsOneWay = true)]
        void NotifyDocumentUpdated(Document document);
    }
}
