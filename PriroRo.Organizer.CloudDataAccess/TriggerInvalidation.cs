using System;
using System.Linq;
using System.Runtime.CompilerServices;
using PostSharp.Aspects;
using PostSharp.Extensibility;

namespace PriroRo.Organizer.CloudDataAccess
{
    /// <summary>
    ///     Removes the cached entry of the intercepted method call when the method exits.
    /// </summary>
    [Serializable]
    public class TriggerInvalidation : OnMethodBoundaryAspect
    {
        /// <summary>
        /// Created lazily so that every constructor can set its properties through the KeyBuilder
        /// getter.
        /// </summary>
        private KeyBuilder _keyBuilder;

        /// <summary>
        ///     KeyBuilder object that is associated with this cache.
        /// </summary>
        public KeyBuilder KeyBuilder
        {
            get { return _keyBuilder ?? (_keyBuilder = new KeyBuilder()); }
        }

        public TriggerInvalidation(string groupName, CacheSettings settings, string parameterProperty)
        {
            KeyBuilder.GroupName = groupName;
            KeyBuilder.Settings = settings;
            KeyBuilder.ParameterProperty = parameterProperty;
        }

        public TriggerInvalidation(string groupName, CacheSettings settings)
            : this(groupName, settings, String.Empty)
        {
        }

        public TriggerInvalidation(string groupName)
            : this(groupName, CacheSettings.Default, String.Empty)
        {
        }

        public TriggerInvalidation()
            : this(String.Empty)
        {
        }

        /// <summary>
        /// Runs at build time. The method name and parameters are serialized with the aspect, so
        /// OnExit needs no reflection at run time.
        /// </summary>
        public override void CompileTimeInitialize(System.Reflection.MethodBase method, AspectInfo aspectInfo)
        {
            KeyBuilder.MethodParameters = method.GetParameters();
            KeyBuilder.MethodName = string.Format("{0}.{1}", method.DeclaringType.FullName, method.Name);
        }

        /// <summary>
        ///     Delete the cached entry on method exit.
        /// </summary>
        /// <param name="args">Event arguments representing method arguments.</param>
        public override void OnExit(MethodExecutionArgs args)
        {
            // OnExit also runs when the method throws, so the entry is removed even if the call
            // failed. The key must be built the same way as in the caching aspect, or nothing
            // matches.
            var cacheKey = KeyBuilder.BuildCacheKey(args.Instance, args.Arguments);
            if (CacheService.Cache.Contains(cacheKey))
            {
                CacheService.Cache.Delete(cacheKey);
            }

            base.OnExit(args);
        }
    }
}
