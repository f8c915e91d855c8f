/*
 * Turns on Nancy token authentication for each request's pipelines, using a tokenizer whose tokens
 * expire after fifteen minutes.
 */
using Nancy;
using Nancy.Authentication.Token;
using Nancy.Bootstrapper;

namespace priroRo.Organizer.OP.Server
{
    public class Request : IRequestStartup
    {
        public void Initialize(IPipelines pipelines, NancyContext context)
        {
            TokenAuthentication.Enable(pipelines, new TokenAuthenticationConfiguration(new Tokenizer(cfg =>
            {
                // Tokens older than this span no longer authenticate, so clients must obtain a new
                // one.
                cfg.TokenExpiration(() => System.TimeSpan.FromMinutes(15));
            })));
        }
    }
}
