/*
 * Declares a WCF service contract for label groups: listing all of them, fetching one by GUID, and
 * inserting, updating or deleting whole LabelGroup entities.
 */
using System.ServiceModel;
using PriroRo.Organizer.Entities;
using System;
using System.Collections.Generic;

namespace PriroRo.Organizer.IDataAccess
{
    /// <summary>
    /// Delete and Update take the whole entity rather than an ID.
    /// </summary>
    [ServiceContract(Namespace = "http://services.filing-suite.example/2011/01")]
    public interface ILabelGroups
    {
        /// <summary>
        /// Each operation has an explicit Name, so its wire name differs from the label contract's,
        /// which shares this namespace.
        /// </summary>
        [OperationContract(Name = "GetAllLabelGroups")]
        List<LabelGroup> GetAll();
        [OperationContract(Name = "GetLabelGroup")]
        LabelGroup Get(Guid id);
        [OperationContract(Name = "DeleteLabelGroup")]
        void Delete(LabelGroup labelGroup);
        [OperationContract(Name = "InsertLabelGroup")]
        void Insert(LabelGroup labelGroup);
        [OperationContract(Name = "UpdateLabelGroup")]
        void Update(LabelGroup labelGroup);
    }
}
