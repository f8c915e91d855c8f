/*
 * Times each HTTP request passing through the client's handler pipeline and writes its URI and
 * elapsed time to the trace output.
 */
using System.Net.Http;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using System.Net.Http.Headers;

namespace PriroRo.Organizer.CloudDataAccess
{
    public class LoggingHandler : DelegatingHandler
    {

        public LoggingHandler(HttpMessageHandler innerHandler)
            : base(innerHandler)
        {       }

        public LoggingHandler()
        {       }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var sw = Stopwatch.StartNew();
            var task = base.SendAsync(request, cancellationToken);
            // Waits for the inner handler's response so the stopwatch covers the whole round trip,
            // then hands that response back as an already completed task.
            var response = task.Result;
            sw.Stop();
            Trace.TraceInformation("Request: " + request.RequestUri + " Duration: " + sw.Elapsed);
            var completion = new TaskCompletionSource<HttpResponseMessage>();
            completion.SetResult(response);
            return completion.Task;
        }
    }
}
