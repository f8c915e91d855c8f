/*
 * Event type whose payload is a whole Label object rather than a Guid.
 */
using PriroRo.Organizer.Entities;
using Microsoft.Practices.Composite.Presentation.Events;

namespace PriroRo.Organizer.ViewModels
{
    public class LabelSearchAddEvent : CompositePresentationEvent<Label>
    {
    }
}
