/*
 * Typed aggregator events for label add, delete and update, each carrying the affected Label
 * object itself.
 */
using PriroRo.Organizer.Entities;
using Microsoft.Practices.Composite.Presentation.Events;

namespace PriroRo.Organizer.IDataAccess
{
    public class LabelAddedEvent : CompositePresentationEvent<Label>
    {
    }

    public class LabelDeletedEvent : CompositePresentationEvent<Label>
    {
    }

    public class LabelUpdatedEvent : CompositePresentationEvent<Label>
    {
    }
}
