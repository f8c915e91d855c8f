using System;
using PostSharp.Aspects;

namespace PriroRo.Organizer.Logging
{
    /// <summary>
    /// Marks a method whose calls are logged. It is a PostSharp aspect: without weaving it does not
    /// run.
    /// </summary>
    [Serializable]
    public class LogFilter : OnMethodBoundaryAspect
    {
    }
}
