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
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public abstract class OnMethodBoundaryAspect : Attribute
    {
        public virtual void CompileTimeInitialize(MethodBase method, AspectInfo aspectInfo)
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
}
