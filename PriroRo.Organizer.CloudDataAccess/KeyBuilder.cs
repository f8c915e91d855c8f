using System;
using System.Linq;
using System.Reflection;
using PostSharp.Aspects;

namespace PriroRo.Organizer.CloudDataAccess
{
    /// <summary>
    /// How a cache key is built from a call.
    /// </summary>
    public enum CacheSettings
    {
        /// <summary>
        /// The key holds every argument.
        /// </summary>
        Default
    }

    /// <summary>
    /// Builds the cache key of a call: the group name (or the method name when there is no group),
    /// then the arguments, or the named property of each argument.
    /// </summary>
    [Serializable]
    public class KeyBuilder
    {
        public string GroupName { get; set; }
        public CacheSettings Settings { get; set; }
        public string ParameterProperty { get; set; }
        public ParameterInfo[] MethodParameters { get; set; }
        public string MethodName { get; set; }

        public string BuildCacheKey(object instance, Arguments arguments)
        {
            var key = string.IsNullOrEmpty(GroupName) ? MethodName : GroupName;
            var values = Enumerable.Range(0, arguments.Count).Select(i =>
            {
                var argument = arguments[i];
                if (argument != null && !string.IsNullOrEmpty(ParameterProperty))
                    argument = argument.GetType().GetProperty(ParameterProperty)?.GetValue(argument);
                return argument == null ? "null" : argument.ToString();
            });
            return key + "(" + string.Join(",", values) + ")";
        }
    }
}
