/*
 * Aggregator event whose payload is an Exception object.
 */
using Microsoft.Practices.Composite.Presentation.Events;
using System;

namespace PriroRo.Organizer.IDataAccess
{
    public class ServerConnectionUnavailableEvent : CompositePresentationEvent<Exception>
    {
    }
}
