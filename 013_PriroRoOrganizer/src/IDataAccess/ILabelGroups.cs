using PriroRo.Organizer.Entities;
using System;
using System.Collections.Generic;

namespace PriroRo.Organizer.IDataAccess
{
    /// <summary>
    /// Delete and Update take the whole entity rather than an ID.
    /// </summary>
    public interface ILabelGroups
    {
        List<LabelGroup> GetAll();
        LabelGroup Get(Guid id);
        void Delete(LabelGroup labelGroup);
        void Insert(LabelGroup labelGroup);
        void Update(LabelGroup labelGroup);
    }
}
