using System.ServiceModel;
using PriroRo.Organizer.IDataAccess;

namespace PriroRo.Organizer.ServiceLibrary
{
    /// <summary>
    /// The enterprise service's contract: the operations of the data-access interfaces, each under
    /// its own operation name.
    /// </summary>
    [ServiceContract(Namespace = "http://services.filing-suite.example/2011/01")]
    public interface IeDocService : ILabels, ILabelGroups, IDocuments, IUsers, IFiles, ISearch, IDocumentVersions, IAuditLogs
    {
    }
}
