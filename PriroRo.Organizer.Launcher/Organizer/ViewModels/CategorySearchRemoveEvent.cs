/*
 * A separate event type, also with a Guid payload, so its subscribers stay apart from the add
 * event's.
 */
using Microsoft.Practices.Composite.Presentation.Events;
using System;

namespace PriroRo.Organizer.ViewModels
{
    public class CategorySearchRemoveEvent : CompositePresentationEvent<Guid>
    {
    }
}
