/*
 * Typed aggregator events for documents; added and updated carry only the document Guid, while
 * deleted carries the whole Document.
 */
using PriroRo.Organizer.Entities;
using System;
using Microsoft.Practices.Composite.Presentation.Events;

namespace PriroRo.Organizer.IDataAccess
{
    public class DocumentAddedEvent : CompositePresentationEvent<Guid>
    {
    }

    public class DocumentDeletedEvent : CompositePresentationEvent<Document>
    {
    }

    public class DocumentUpdatedEvent : CompositePresentationEvent<Guid>
    {
    }
}
