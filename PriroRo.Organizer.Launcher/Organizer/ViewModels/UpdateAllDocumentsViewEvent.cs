/*
 * Defines a Prism event-aggregator event carrying a bool payload, adding no members of its own.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace PriroRo.Organizer.ViewModels
{
    public class UpdateAllDocumentsViewEvent : CompositePresentationEvent<bool> { }
}
