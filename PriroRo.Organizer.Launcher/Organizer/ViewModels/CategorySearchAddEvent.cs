/*
 * Declares a Prism event-aggregator event type whose published payload is a Guid.
 */
using Microsoft.Practices.Composite.Presentation.Events;
using System;

namespace PriroRo.Organizer.ViewModels
{
    public class CategorySearchAddEvent : CompositePresentationEvent<Guid>
    {
    }
}
