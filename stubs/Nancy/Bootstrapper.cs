// Stand-in for Nancy 1.x (not served by any registry): the bootstrapper that finds the modules and
// startup classes of the loaded assemblies, the request pipelines, route matching and response
// negotiation (Json.NET), and the TinyIoC container. Only the members this product calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Nancy.Bootstrapper;
using Nancy.ModelBinding;
using Nancy.TinyIoc;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Nancy.Bootstrapper
{
    public class ErrorPipeline
    {
        public List<Func<NancyContext, Exception, dynamic>> Items { get; } = new List<Func<NancyContext, Exception, dynamic>>();

        public void AddItemToEndOfPipeline(Func<NancyContext, Exception, dynamic> item)
        {
            Items.Add(item);
        }
    }

    public interface IPipelines
    {
        BeforePipeline BeforeRequest { get; }
        AfterPipeline AfterRequest { get; }
        ErrorPipeline OnError { get; }
    }

    public class Pipelines : IPipelines
    {
        public BeforePipeline BeforeRequest { get; } = new BeforePipeline();
        public AfterPipeline AfterRequest { get; } = new AfterPipeline();
        public ErrorPipeline OnError { get; } = new ErrorPipeline();

        /// <summary>
        /// A copy for one request, so what a request startup adds stays with that request.
        /// </summary>
        public Pipelines Clone()
        {
            var copy = new Pipelines();
            copy.BeforeRequest.Items.AddRange(BeforeRequest.Items);
            copy.AfterRequest.Items.AddRange(AfterRequest.Items);
            copy.OnError.Items.AddRange(OnError.Items);
            return copy;
        }
    }

    /// <summary>
    /// Found in the loaded assemblies and run once when the application starts.
    /// </summary>
    public interface IApplicationStartup
    {
        void Initialize(IPipelines pipelines);
    }

    /// <summary>
    /// Found in the loaded assemblies and run at the start of every request.
    /// </summary>
    public interface IRequestStartup
    {
        void Initialize(IPipelines pipelines, NancyContext context);
    }

    public interface INancyBootstrapper
    {
        void Initialise();

        Response Handle(NancyContext context);
    }
}

namespace Nancy
{
    public class DefaultNancyBootstrapper : INancyBootstrapper
    {
        private class RouteEntry
        {
            public Type ModuleType;
            public int Index;
            public string Method;
            public string[] Segments;
        }

        private TinyIoCContainer container;
        private Pipelines applicationPipelines;
        private List<Type> requestStartups;
        private readonly List<RouteEntry> routes = new List<RouteEntry>();
        private JsonSerializer serializer;
        private JsonSerializer camelCaseSerializer;

        public void Initialise()
        {
            container = new TinyIoCContainer();
            container.Register<JsonSerializer>(new JsonSerializer());
            ConfigureApplicationContainer(container);
            serializer = container.Resolve<JsonSerializer>();
            camelCaseSerializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ReferenceLoopHandling = serializer.ReferenceLoopHandling,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });
            Nancy.ModelBinding.ModuleExtensions.Serializer = serializer;

            var nancy = typeof(NancyModule).Assembly;
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && (a == nancy || a.GetReferencedAssemblies().Any(r => r.Name == nancy.GetName().Name)))
                .SelectMany(a => a.GetTypes())
                .Where(t => t.IsClass && !t.IsAbstract && t.IsPublic)
                .ToList();

            foreach (var moduleType in types.Where(t => typeof(NancyModule).IsAssignableFrom(t)))
            {
                var module = (NancyModule)container.Resolve(moduleType);
                for (int i = 0; i < module.Routes.Count; i++)
                {
                    routes.Add(new RouteEntry
                    {
                        ModuleType = moduleType,
                        Index = i,
                        Method = module.Routes[i].Method,
                        Segments = module.Routes[i].Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                    });
                }
            }

            applicationPipelines = new Pipelines();
            foreach (var startup in types.Where(t => typeof(IApplicationStartup).IsAssignableFrom(t)))
                ((IApplicationStartup)container.Resolve(startup)).Initialize(applicationPipelines);
            requestStartups = types.Where(t => typeof(IRequestStartup).IsAssignableFrom(t)).ToList();
        }

        protected virtual void ConfigureApplicationContainer(TinyIoCContainer container)
        {
        }

        protected virtual void RequestStartup(TinyIoCContainer container, IPipelines pipelines, NancyContext context)
        {
        }

        /// <summary>
        /// Before-request items, the route's module (its Before, the route, its After), then the
        /// after-request items; an exception goes to the error items, and a 500 when none answers.
        /// </summary>
        public Response Handle(NancyContext context)
        {
            var pipelines = applicationPipelines.Clone();
            try
            {
                RequestStartup(container, pipelines, context);
                foreach (var startup in requestStartups)
                    ((IRequestStartup)container.Resolve(startup)).Initialize(pipelines, context);

                context.Response = pipelines.BeforeRequest.Invoke(context) ?? InvokeRoute(context);
                pipelines.AfterRequest.Invoke(context);
            }
            catch (Exception exception)
            {
                Response response = null;
                foreach (var item in pipelines.OnError.Items)
                {
                    object result = item(context, exception);
                    if (result != null)
                    {
                        response = Negotiate(result);
                        break;
                    }
                }
                context.Response = response ?? new Response { StatusCode = HttpStatusCode.InternalServerError };
            }
            return context.Response;
        }

        private Response InvokeRoute(NancyContext context)
        {
            var segments = context.Request.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            var candidates = routes
                .Where(r => r.Segments.Length == segments.Length)
                .Select(r => new { Route = r, Parameters = Match(r.Segments, segments) })
                .Where(c => c.Parameters != null)
                .ToList();
            if (candidates.Count == 0)
                return new Response { StatusCode = HttpStatusCode.NotFound };
            // Literal segments count above captures, so "/isenabled" wins over "/{id}".
            var match = candidates
                .Where(c => c.Route.Method.Equals(context.Request.Method, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(c => c.Route.Segments.Count(s => !s.StartsWith("{")))
                .FirstOrDefault();
            if (match == null)
                return new Response { StatusCode = HttpStatusCode.MethodNotAllowed };

            var module = (NancyModule)container.Resolve(match.Route.ModuleType);
            module.Context = context;
            context.Response = module.Before.Invoke(context);
            if (context.Response == null)
            {
                context.Response = Negotiate(module.Routes[match.Route.Index].Action(match.Parameters));
                module.After.Invoke(context);
            }
            return context.Response;
        }

        private static DynamicDictionary Match(string[] pattern, string[] segments)
        {
            var parameters = new DynamicDictionary();
            for (int i = 0; i < pattern.Length; i++)
            {
                if (!pattern[i].StartsWith("{"))
                {
                    if (!pattern[i].Equals(segments[i], StringComparison.OrdinalIgnoreCase))
                        return null;
                    continue;
                }
                var capture = pattern[i].Trim('{', '}').Split(':');
                object value = segments[i];
                if (capture.Length > 1)
                {
                    if (capture[1] == "int" && int.TryParse(segments[i], out var intValue))
                        value = intValue;
                    else if (capture[1] == "long" && long.TryParse(segments[i], out var longValue))
                        value = longValue;
                    else
                        return null;
                }
                parameters[capture[0]] = value;
            }
            return parameters;
        }

        /// <summary>
        /// Status codes and strings become plain responses; any other model is written as JSON.
        /// </summary>
        private Response Negotiate(object result)
        {
            if (result is Response response)
                return response;
            if (result is HttpStatusCode statusCode)
                return statusCode;
            if (result is string text)
                return text;
            var json = Nancy.Json.JsonSettings.RetainCasing ? serializer : camelCaseSerializer;
            return new Response
            {
                ContentType = "application/json; charset=utf-8",
                Contents = stream =>
                {
                    using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
                    {
                        json.Serialize(writer, result);
                    }
                }
            };
        }
    }
}

namespace Nancy.TinyIoc
{
    /// <summary>
    /// Registered instances and implementations; any other class is built with its largest
    /// constructor whose parameters can be resolved the same way.
    /// </summary>
    public class TinyIoCContainer
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private readonly Dictionary<Type, Type> implementations = new Dictionary<Type, Type>();

        public void Register<RegisterType>(RegisterType instance)
        {
            instances[typeof(RegisterType)] = instance;
        }

        public void Register<RegisterType, RegisterImplementation>() where RegisterImplementation : RegisterType
        {
            instances.Remove(typeof(RegisterType));
            implementations[typeof(RegisterType)] = typeof(RegisterImplementation);
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            if (instances.TryGetValue(type, out var instance))
                return instance;
            if (implementations.TryGetValue(type, out var implementation))
                type = implementation;
            var constructor = type.GetConstructors()
                .Where(c => c.GetParameters().All(p => CanResolve(p.ParameterType)))
                .OrderByDescending(c => c.GetParameters().Length)
                .First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        private bool CanResolve(Type type)
        {
            return instances.ContainsKey(type) || implementations.ContainsKey(type) ||
                   (type.IsClass && !type.IsAbstract && type != typeof(string) && type.GetConstructors().Length > 0);
        }
    }
}
