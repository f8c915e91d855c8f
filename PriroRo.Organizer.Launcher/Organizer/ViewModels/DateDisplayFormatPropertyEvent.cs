/*
 * Declares three empty Prism event types that each carry a bool; being separate types, each one
 * gets its own publish/subscribe channel.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace PriroRo.Organizer.ViewModels
{
    public class ShowNotificationIconPropertyChangedEvent : CompositePresentationEvent<bool>
    {
    }
    public class ShowDocumentNamePropertyChangedEvent : CompositePresentationEvent<bool>
    {
    }

    public class DateDisplayFormatPropertyChangedEvent : CompositePresentationEvent<bool>
    {
    }
}
