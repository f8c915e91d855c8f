// Stand-in for Nancy 1.x (not served by any registry): modules with their routes and module
// pipelines, model binding (Json.NET body or form fields) with DataAnnotations validation, and the
// authentication requirement. Only the members this product calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using Nancy.ModelBinding;
using Newtonsoft.Json;

namespace Nancy
{
    public class Route
    {
        public string Method { get; set; }
        public string Path { get; set; }
        public Func<dynamic, dynamic> Action { get; set; }
    }

    public class RouteBuilder
    {
        private readonly string method;
        private readonly NancyModule module;

        public RouteBuilder(string method, NancyModule module)
        {
            this.method = method;
            this.module = module;
        }

        public Func<dynamic, dynamic> this[string path]
        {
            set { module.Routes.Add(new Route { Method = method, Path = module.ModulePath + path, Action = value }); }
        }
    }

    public class BeforePipeline
    {
        public List<Func<NancyContext, Response>> Items { get; } = new List<Func<NancyContext, Response>>();

        public void AddItemToEndOfPipeline(Func<NancyContext, Response> item)
        {
            Items.Add(item);
        }

        public static BeforePipeline operator +(BeforePipeline pipeline, Func<NancyContext, Response> item)
        {
            pipeline.AddItemToEndOfPipeline(item);
            return pipeline;
        }

        /// <summary>
        /// The first item that answers with a response ends the pipeline.
        /// </summary>
        public Response Invoke(NancyContext context)
        {
            foreach (var item in Items)
            {
                var response = item(context);
                if (response != null)
                    return response;
            }
            return null;
        }
    }

    public class AfterPipeline
    {
        public List<Action<NancyContext>> Items { get; } = new List<Action<NancyContext>>();

        public void AddItemToEndOfPipeline(Action<NancyContext> item)
        {
            Items.Add(item);
        }

        public static AfterPipeline operator +(AfterPipeline pipeline, Action<NancyContext> item)
        {
            pipeline.AddItemToEndOfPipeline(item);
            return pipeline;
        }

        public void Invoke(NancyContext context)
        {
            foreach (var item in Items)
                item(context);
        }
    }

    public interface INancyModule
    {
        NancyContext Context { get; set; }
        ModelValidationResult ModelValidationResult { get; set; }
    }

    /// <summary>
    /// A module is created for every request; its constructor declares the routes under the
    /// module path.
    /// </summary>
    public abstract class NancyModule : INancyModule
    {
        protected NancyModule() : this(string.Empty)
        {
        }

        protected NancyModule(string modulePath)
        {
            ModulePath = modulePath;
            Get = new RouteBuilder("GET", this);
            Post = new RouteBuilder("POST", this);
            Put = new RouteBuilder("PUT", this);
            Delete = new RouteBuilder("DELETE", this);
        }

        public string ModulePath { get; private set; }
        public List<Route> Routes { get; } = new List<Route>();
        public RouteBuilder Get { get; private set; }
        public RouteBuilder Post { get; private set; }
        public RouteBuilder Put { get; private set; }
        public RouteBuilder Delete { get; private set; }
        public BeforePipeline Before { get; set; } = new BeforePipeline();
        public AfterPipeline After { get; set; } = new AfterPipeline();
        public NancyContext Context { get; set; }
        public Request Request { get { return Context.Request; } }
        public ModelValidationResult ModelValidationResult { get; set; } = new ModelValidationResult();
    }
}

namespace Nancy.Security
{
    public static class ModuleSecurity
    {
        /// <summary>
        /// Answers 401 before any route of the module runs when the request carries no user.
        /// </summary>
        public static void RequiresAuthentication(this NancyModule module)
        {
            module.Before.AddItemToEndOfPipeline(context =>
                context.CurrentUser == null || string.IsNullOrWhiteSpace(context.CurrentUser.UserName)
                    ? new Response { StatusCode = HttpStatusCode.Unauthorized }
                    : null);
        }
    }
}

namespace Nancy.ModelBinding
{
    public class ModelValidationResult
    {
        public List<ValidationResult> Errors { get; } = new List<ValidationResult>();

        public bool IsValid { get { return Errors.Count == 0; } }
    }

    public static class ModuleExtensions
    {
        /// <summary>
        /// The serializer the bootstrapper's container holds, used for request and response bodies.
        /// </summary>
        public static JsonSerializer Serializer { get; set; } = new JsonSerializer();

        /// <summary>
        /// A JSON body is read with the serializer; form fields are set on the properties of the same
        /// name.
        /// </summary>
        public static T Bind<T>(this INancyModule module)
        {
            var request = module.Context.Request;
            var contentType = request.Headers["Content-Type"].FirstOrDefault() ?? string.Empty;
            if (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) ||
                contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                var model = Activator.CreateInstance<T>();
                DynamicDictionary form = request.Form;
                foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite && form.ContainsKey(p.Name)))
                {
                    string text = form[property.Name];
                    var converter = TypeDescriptor.GetConverter(property.PropertyType);
                    property.SetValue(model, converter.ConvertFromInvariantString(text));
                }
                return model;
            }

            request.Body.Position = 0;
            using (var reader = new JsonTextReader(new StreamReader(request.Body, System.Text.Encoding.UTF8, true, 1024, true)))
            {
                return Serializer.Deserialize<T>(reader);
            }
        }

        /// <summary>
        /// Binds, then checks the model's DataAnnotations attributes into ModelValidationResult.
        /// </summary>
        public static T BindAndValidate<T>(this INancyModule module)
        {
            var model = module.Bind<T>();
            var result = new ModelValidationResult();
            if (model == null)
            {
                result.Errors.Add(new ValidationResult("No model was sent."));
            }
            else
            {
                foreach (var property in typeof(T).GetProperties())
                {
                    var attributes = property.GetCustomAttributes<ValidationAttribute>().ToList();
                    if (attributes.Count == 0)
                        continue;
                    var context = new ValidationContext(model) { MemberName = property.Name };
                    Validator.TryValidateValue(property.GetValue(model), context, result.Errors, attributes);
                }
            }
            module.ModelValidationResult = result;
            return model;
        }
    }
}
