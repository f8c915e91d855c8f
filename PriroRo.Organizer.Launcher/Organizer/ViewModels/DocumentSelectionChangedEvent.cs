/*
 * Defines a Prism event-aggregator event whose subscribers receive a non-generic IList payload.
 */
using System.Collections;
using Microsoft.Practices.Composite.Presentation.Events;

namespace PriroRo.Organizer.ViewModels
{
    public class DocumentSelectionChangedEvent : CompositePresentationEvent<IList> { }
}
