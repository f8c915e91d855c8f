/*
 * Typed aggregator events for label group add, delete and update; each carries the whole
 * LabelGroup object as its payload.
 */
using PriroRo.Organizer.Entities;
using Microsoft.Practices.Composite.Presentation.Events;

namespace PriroRo.Organizer.IDataAccess
{
    public class LabelGroupAddedEvent : CompositePresentationEvent<LabelGroup>
    {
    }

    public class LabelGroupDeletedEvent : CompositePresentationEvent<LabelGroup>
    {
    }

    public class LabelGroupUpdatedEvent : CompositePresentationEvent<LabelGroup>
    {
    }
}
