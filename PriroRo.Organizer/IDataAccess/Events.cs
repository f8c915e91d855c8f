/*
 * Exposes one static event aggregator, created once, so every caller of EventAggregator publishes
 * and subscribes through the same instance.
 */
using Microsoft.Practices.Composite.Events;
using PriroRo.Organizer.Entities;

namespace PriroRo.Organizer.IDataAccess
{
    public class Events
    {
        private static IEventAggregator eventAggregator = new EventAggregator();
        public static IEventAggregator EventAggregator
        {
            get
            {
                return eventAggregator;
            }
        }
    }
}
