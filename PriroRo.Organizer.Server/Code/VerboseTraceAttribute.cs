/*
 * Aspect for methods that writes Info entries to the "Diagnostics" NLog logger on entry, on
 * successful return and on exception. The method's full name is computed once at build time in
 * CompileTimeInitialize and travels with the serialized aspect, so the runtime hooks only format
 * strings. On an exception it also logs the instance, each argument value, and the exception type
 * and message.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Reflection;
using PostSharp.Aspects;
using PostSharp.Extensibility;
using NLog;

namespace PriroRo.Organizer.Server.Code
{
    [Localizable(false)]
    [Serializable]
    [MulticastAttributeUsage(MulticastTargets.Method, AllowExternalAssemblies = false)]
    public class VerboseTraceAttribute : OnMethodBoundaryAspect
    {
        /// <summary>
        /// Filled in at compile time and carried into runtime through the aspect's serialization,
        /// which is why the class is marked Serializable.
        /// </summary>
        string methodName;

        public override void CompileTimeInitialize(MethodBase method, AspectInfo aspectInfo)
        {
            // For example, "PriroRo.Organizer.Server.Code.ApplicationHelper.CheckDatabase".
            methodName = method.DeclaringType.FullName + "." + method.Name;
        }
                
        public override void OnEntry(MethodExecutionArgs args)
        {
            LogManager.GetLogger("Diagnostics").Info("Enter {0}", methodName);
        }

        public override void OnSuccess(MethodExecutionArgs args)
        {
            LogManager.GetLogger("Diagnostics").Info("Success {0}", methodName);
        }

        public override void OnException(MethodExecutionArgs args)
        {
            StringBuilder message = new StringBuilder(1024);
            message.Append(methodName);
            message.Append('(');

            object instance = args.Instance;
            if (instance != null)
            {
                message.Append("this = ");
                message.Append(instance);
                
                if (args.Arguments.Count > 0)
                    message.Append(", ");
            }

            // Arguments are appended by their ToString, with null shown as <null>. An instance
            // call with arguments 5 and null that throws gives "Type.Method(this = obj, 5,
            // <null>)" followed directly by the exception type name, a colon and the message.
            for (int i = 0; i < args.Arguments.Count; i++)
            {
                if (i > 0)
                    message.Append(", ");

                message.Append(args.Arguments.GetArgument( i ) ?? "<null>");
            }

            message.AppendFormat(")");
            message.Append(args.Exception.GetType().Name);            
            message.Append(": ");
            message.Append(args.Exception.Message);
            LogManager.GetLogger("Diagnostics").Info(message.ToString());        
        }
    }
}
