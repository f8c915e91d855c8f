using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using NLog;
using PostSharp.Aspects;
using PostSharp.Extensibility;

namespace priroRo.Organizer.OP.Manager.Code
{
    /// <summary>
    /// Applies only to methods in this assembly; each target method gets its own aspect instance.
    /// </summary>
    [MulticastAttributeUsage(MulticastTargets.Method, AllowExternalAssemblies = false)]
    [Serializable]
    [Localizable(false)]
    public class VerboseTraceAttribute : OnMethodBoundaryAspect
    {
        // Set at build time and serialized with the aspect.
        string methodName;

        public VerboseTraceAttribute()
        {
            // For async and iterator methods, entry and success are logged around the stub call,
            // not the full awaited work.
            this.ApplyToStateMachine = false;
        }

        // The CompileTimeInitialize method is invoked once for each method to
        // which the current custom attribute instance is applied.
        public override void CompileTimeInitialize(MethodBase method, AspectInfo aspectInfo)
        {
            // Done at build time so no reflection runs per call; for example
            // "Services.priroRoOrganizerServer.Start".
            this.methodName = method.DeclaringType.FullName + "." + method.Name;
        }

        // This method is invoked before the body of the target method.
        public override void OnEntry(MethodExecutionArgs args)
        {
            Logger logger = LogManager.GetLogger("Trace");
            logger.Info("{0}: Enter", this.methodName);
        }

        public override void OnSuccess(MethodExecutionArgs args)
        {
            Logger logger = LogManager.GetLogger("Trace");
            logger.Info("{0}: Success", this.methodName);
        }

        // This method is invoked if the method returns an exception
        // (instruction throw in IL).
        public override void OnException(MethodExecutionArgs args)
        {
            // Produces text like "Type.Method(this=obj; a, null): Exception IOException: message".
            StringBuilder sb = new StringBuilder(1024);
            sb.Append(this.methodName);
            sb.Append('(');

            // Add the instance on which the method is being executed, if any.
            object instance = args.Instance;
            if (instance != null)
            {
                sb.Append("this=");
                // Uses the instance's ToString, so logged content depends on each type's override.
                sb.Append(instance);
                if (args.Arguments.Count > 0) sb.Append("; ");
            }

            // Add method arguments.
            for (int i = 0; i < args.Arguments.Count; i++)
            {
                if (i > 0) sb.Append(", ");
                // Arguments are written as-is, so any sensitive values passed in appear in the
                // trace log.
                sb.Append(args.Arguments.GetArgument(i) ?? "null");
            }

            sb.AppendFormat("): Exception ");
            sb.Append(args.Exception.GetType().Name);
            sb.Append(": ");
            sb.Append(args.Exception.Message);

            Logger logger = LogManager.GetLogger("Trace");
            // Logged at Info level and not rethrown here, so the original exception still
            // propagates normally.
            logger.Info(sb.ToString());
        }
    }
}
