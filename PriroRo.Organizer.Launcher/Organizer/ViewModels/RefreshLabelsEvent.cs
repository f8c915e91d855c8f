/*
 * Another bool-payload event; being its own type keeps its subscribers apart from
 * ClearLabelSearchEvent's.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace PriroRo.Organizer.ViewModels
{
    public class RefreshLabelsEvent : CompositePresentationEvent<bool>
    {
    }
}
