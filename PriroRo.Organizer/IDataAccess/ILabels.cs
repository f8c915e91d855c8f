/*
 * Declares a WCF service contract for labels, with lookup by GUID, listing of all labels, and
 * insert, update and delete that take a whole Label.
 */
using System.ServiceModel;
using PriroRo.Organizer.Entities;
using System;
using System.Collections.Generic;

namespace PriroRo.Organizer.IDataAccess
{
    /// <summary>
    /// Get returns one label by ID; GetAll returns every label.
    /// </summary>
    [ServiceContract(Namespace = "http://services.filing-suite.example/2011/01")]
    public interface ILabels
    {
        [OperationContract(Name = "GetLabel")]
        Label Get(Guid id);
        [OperationContract(Name = "GetAllLabels")]
        List<Label> GetAll();
        /// <summary>
        /// As in the label group contract, removal takes the entity itself rather than its Guid.
        /// </summary>
        [OperationContract(Name = "DeleteLabel")]
        void Delete(Label label);
        [OperationContract(Name = "InsertLabel")]
        void Insert(Label label);
        [OperationContract(Name = "UpdateLabel")]
        void Update(Label label);
    }
}
