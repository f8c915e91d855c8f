using PriroRo.Organizer.Entities;
using System;
using System.Collections.Generic;

namespace PriroRo.Organizer.IDataAccess
{
    /// <summary>
    /// Get returns one label by ID; GetAll returns every label.
    /// </summary>
    public interface ILabels
    {
        Label Get(Guid id);
        List<Label> GetAll();
        void Delete(Label label);
        void Insert(Label label);
        void Update(Label label);
    }
}
