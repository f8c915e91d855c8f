using PriroRo.Organizer.Entities;
using System;
using System.Collections.Generic;

namespace PriroRo.Organizer.IDataAccess
{
    /// <summary>
    /// MakeCurrent takes a document ID and one of that document's version numbers.
    /// </summary>
    public interface IDocumentVersions
    {
        List<DocumentVersion> Get(Guid id);
        bool IsEnabled();
        void MakeCurrent(Guid id, int version);
    }
}
