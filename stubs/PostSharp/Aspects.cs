// Stand-in for the PostSharp aspect base types (not served by any registry), with only the members
// this product's aspects use. PostSharp weaves aspects into the methods they mark at build time;
// no weaver runs here, so these attributes are never invoked.
using System;
using System.Reflection;

namespace PostSharp.Aspects
{
    public class AspectInfo
    {
    }

    /// <summary>
    /// The arguments of an intercepted call.
    /// </summary>
    public class Arguments
    {
        private readonly object[] values;

        public Arguments(object[] values)
        {
            this.values = values;
        }

        public int Count { get { return values.Length; } }

        public object this[int index] { get { return values[index]; } }

        public object GetArgument(int index)
        {
            return values[index];
        }
    }

    public class MethodExecutionArgs
    {
        public MethodExecutionArgs(object instance, Arguments arguments)
        {
            Instance = instance;
            Arguments = arguments;
        }

        public object Instance { get; private set; }
        public Arguments Arguments { get; private set; }
        public Exception Exception { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public abstract class OnMethodBoundaryAspect : Attribute
    {
        /// <summary>
        /// Whether an async or iterator method is wrapped around all its work or only its first
        /// call.
        /// </summary>
        public bool ApplyToStateMachine { get; set; }

        public virtual void CompileTimeInitialize(MethodBase method, AspectInfo aspectInfo)
        {
        }

        public virtual void OnEntry(MethodExecutionArgs args)
        {
        }

        public virtual void OnSuccess(MethodExecutionArgs args)
        {
        }

        public virtual void OnException(MethodExecutionArgs args)
        {
        }

        public virtual void OnExit(MethodExecutionArgs args)
        {
        }
    }
}

namespace PostSharp.Extensibility
{
    /// <summary>
    /// The kinds of element an aspect can be applied to.
    /// </summary>
    public enum MulticastTargets
    {
        Method
    }

    /// <summary>
    /// Where an aspect may be applied.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MulticastAttributeUsageAttribute : Attribute
    {
        public MulticastAttributeUsageAttribute(MulticastTargets validOn)
        {
            ValidOn = validOn;
        }

        public MulticastTargets ValidOn { get; private set; }
        public bool AllowExternalAssemblies { get; set; }
    }
}

namespace PostSharp.Patterns.Diagnostics
{
    /// <summary>
    /// Logs entry to and exit from the methods it marks (with weaving only).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true)]
    public class LogAttribute : PostSharp.Aspects.OnMethodBoundaryAspect
    {
        public int AttributePriority { get; set; }

        /// <summary>
        /// Takes the member out of a [Log] given to its class.
        /// </summary>
        public bool AttributeExclude { get; set; }
    }
}
