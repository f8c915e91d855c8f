/*
 * Event type with a bool payload; it adds no members to its Prism base.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace PriroRo.Organizer.ViewModels
{
    public class ClearLabelSearchEvent : CompositePresentationEvent<bool>
    {
    }
}
