/*
 * Event type carrying a Guid, unlike the label add event's Label payload.
 */
using Microsoft.Practices.Composite.Presentation.Events;
using System;

namespace PriroRo.Organizer.ViewModels
{
    public class LabelSearchRemoveEvent : CompositePresentationEvent<Guid>
    {
    }
}
