// Stand-in for Nancy.Authentication.Token (not served by any registry): a signed token carrying the
// user name, the claims, the time it was issued and the client's User-Agent, read back from the
// "Authorization: Token <token>" header while it has not expired. The signing key is kept in the
// program's keyChain folder, so tokens outlive a restart of the server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Nancy.Bootstrapper;
using Nancy.Security;

namespace Nancy.Authentication.Token
{
    public interface ITokenizer
    {
        string Tokenize(IUserIdentity userIdentity, NancyContext context);

        IUserIdentity Detokenize(string token, NancyContext context);
    }

    public class TokenizerConfigurator
    {
        internal Func<TimeSpan> Expiration = () => TimeSpan.FromDays(1);

        public TokenizerConfigurator TokenExpiration(Func<TimeSpan> expiration)
        {
            Expiration = expiration;
            return this;
        }
    }

    public class Tokenizer : ITokenizer
    {
        /// <summary>
        /// One signing key, shared by every tokenizer, made on first use.
        /// </summary>
        private static readonly byte[] key = LoadKey(System.IO.Path.Combine(AppContext.BaseDirectory, "keyChain", "keys.bin"));
        private readonly TokenizerConfigurator configuration = new TokenizerConfigurator();

        public Tokenizer() : this(null)
        {
        }

        public Tokenizer(Action<TokenizerConfigurator> configuration)
        {
            configuration?.Invoke(this.configuration);
        }

        private static byte[] LoadKey(string file)
        {
            if (System.IO.File.Exists(file))
                return System.IO.File.ReadAllBytes(file);
            var newKey = RandomNumberGenerator.GetBytes(32);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            System.IO.File.WriteAllBytes(file, newKey);
            return newKey;
        }

        public string Tokenize(IUserIdentity userIdentity, NancyContext context)
        {
            var payload = string.Join("\n", userIdentity.UserName, string.Join("\t", userIdentity.Claims ?? Enumerable.Empty<string>()),
                DateTime.UtcNow.Ticks, context.Request.Headers.UserAgent);
            var data = Encoding.UTF8.GetBytes(payload);
            return Convert.ToBase64String(data) + ":" + Convert.ToBase64String(HMACSHA256.HashData(key, data));
        }

        /// <summary>
        /// Null for a token that is malformed, forged, expired or sent by another User-Agent.
        /// </summary>
        public IUserIdentity Detokenize(string token, NancyContext context)
        {
            try
            {
                var parts = token.Split(':');
                var data = Convert.FromBase64String(parts[0]);
                if (!CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(key, data), Convert.FromBase64String(parts[1])))
                    return null;
                var fields = Encoding.UTF8.GetString(data).Split('\n');
                var issued = new DateTime(long.Parse(fields[2]), DateTimeKind.Utc);
                if (DateTime.UtcNow - issued > configuration.Expiration() || fields[3] != context.Request.Headers.UserAgent)
                    return null;
                return new TokenUserIdentity { UserName = fields[0], Claims = fields[1].Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries) };
            }
            catch (FormatException)
            {
                return null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }

        private class TokenUserIdentity : IUserIdentity
        {
            public string UserName { get; set; }
            public IEnumerable<string> Claims { get; set; }
        }
    }

    public class TokenAuthenticationConfiguration
    {
        public TokenAuthenticationConfiguration(ITokenizer tokenizer, object userIdentityResolver = null)
        {
            Tokenizer = tokenizer;
        }

        public ITokenizer Tokenizer { get; private set; }
    }

    public static class TokenAuthentication
    {
        private const string Scheme = "Token ";

        /// <summary>
        /// Sets the request's user from a valid token; a missing or invalid one leaves it as it is.
        /// </summary>
        public static void Enable(IPipelines pipelines, TokenAuthenticationConfiguration configuration)
        {
            pipelines.BeforeRequest.AddItemToEndOfPipeline(context =>
            {
                var authorization = context.Request.Headers.Authorization;
                if (authorization.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
                {
                    var user = configuration.Tokenizer.Detokenize(authorization.Substring(Scheme.Length).Trim(), context);
                    if (user != null)
                        context.CurrentUser = user;
                }
                return null;
            });
        }
    }
}
