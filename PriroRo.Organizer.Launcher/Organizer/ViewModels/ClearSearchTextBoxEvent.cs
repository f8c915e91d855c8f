/*
 * Defines a Prism event-aggregator event with a bool payload, which publishers and subscribers
 * share.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace PriroRo.Organizer.ViewModels
{
    public class ClearSearchTextBoxEvent : CompositePresentationEvent<bool> { }
}
