/*
 * Customises Nancy startup: the application container gets a token generator and a JSON serializer
 * that skips reference loops, and every request pipeline gets token authentication.
 */
using System;
using Nancy;
using Nancy.Authentication.Token;
using Nancy.Bootstrapper;
using Nancy.TinyIoc;
using Newtonsoft.Json;

namespace priroRo.Organizer.OP.Server
{
    public class priroRoNancyBootstrapper : DefaultNancyBootstrapper
    {
        protected override void ConfigureApplicationContainer(TinyIoCContainer container)
        {
            base.ConfigureApplicationContainer(container);

            // Tokens expire 30 minutes after issue; one tokenizer instance serves the whole
            // application.
            container.Register<ITokenizer>(new Tokenizer(cfg => { cfg.TokenExpiration(() => TimeSpan.FromMinutes(30)); }));

            container.Register<JsonSerializer, CustomJsonSerializer>();
        }

        protected override void RequestStartup(TinyIoCContainer container, IPipelines pipelines, NancyContext context)
        {
            base.RequestStartup(container, pipelines, context);

            // Runs for each request, using the tokenizer registered in the application container.
            TokenAuthentication.Enable(pipelines, new TokenAuthenticationConfiguration(container.Resolve<ITokenizer>(), null));
        }
    }

    public sealed class CustomJsonSerializer : JsonSerializer
    {
        public CustomJsonSerializer()
        {
            // Ignore drops a property that would point back to an object already being written,
            // instead of throwing.
            ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore;
        }
    }
}
