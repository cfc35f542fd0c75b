// Stands in for the NuGet package modernhttpclient (ModernHttpClient.NativeMessageHandler).
// A plain HttpClientHandler that applies its Timeout to every request, as the native handler does.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
        public NativeMessageHandler() { }

        /// <summary>Time a request may take; null = no limit of its own.</summary>
        public TimeSpan? Timeout { get; set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (Timeout == null) return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                cts.CancelAfter(Timeout.Value);
                try
                {
                    return await base.SendAsync(request, cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    throw new TaskCanceledException("The request timed out after " + Timeout.Value + ".");
                }
            }
        }
    }
}
