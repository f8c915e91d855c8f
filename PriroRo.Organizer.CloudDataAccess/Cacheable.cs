using System;
using PostSharp.Aspects;

namespace PriroRo.Organizer.CloudDataAccess
{
    /// <summary>
    /// Marks a method whose result is kept in CacheService.Cache under the key its KeyBuilder
    /// builds. It is a PostSharp aspect: without weaving it does not run.
    /// </summary>
    [Serializable]
    public class Cacheable : OnMethodBoundaryAspect
    {
    }
}
