// Stand-in for Unity's UnityEngine.Networking web requests (UnityWebRequest, download handlers);
// the engine is not available here. Requests are real HTTP over HttpClient. When the environment
// variable NORSAVIO_WEB_BASE is set (e.g. http://127.0.0.1:5123), every absolute http(s) URL is sent
// to that base instead, keeping its path and query.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        private static readonly HttpClient Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private Dictionary<string, string> _headers;
        private UnityWebRequestAsyncOperation _operation;
        private volatile bool _done;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone => _done;
        public Result result { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public ulong downloadedBytes { get; private set; }
        public bool isHttpError => result == Result.ProtocolError;
        public bool isNetworkError => result == Result.ConnectionError || result == Result.DataProcessingError;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer());
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);

        // The address actually used: NORSAVIO_WEB_BASE + path and query of an absolute http(s) URL.
        internal static string Redirect(string uri)
        {
            var webBase = Environment.GetEnvironmentVariable("NORSAVIO_WEB_BASE");
            if (string.IsNullOrEmpty(webBase) || !Uri.TryCreate(uri, UriKind.Absolute, out var u) ||
                (u.Scheme != Uri.UriSchemeHttp && u.Scheme != Uri.UriSchemeHttps))
            {
                return uri;
            }
            return webBase.TrimEnd('/') + u.PathAndQuery;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call hands back the same operation here, while Unity throws, since a
            // UnityWebRequest can be sent only once.
            if (_operation != null)
            {
                return _operation;
            }
            _operation = new UnityWebRequestAsyncOperation(this);
            if (downloadHandler is DownloadHandlerAssetBundle bundle && bundle.TryLoadFromCache())
            {
                Finish(Result.Success, null);
            }
            else
            {
                Task.Run(Send);
            }
            return _operation;
        }

        private async Task Send()
        {
            using var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            try
            {
                using var request = new HttpRequestMessage(new HttpMethod(method), Redirect(url));
                using var response = await Client.SendAsync(request, cts.Token);
                responseCode = (long)response.StatusCode;
                _headers = response.Headers.Concat(response.Content.Headers)
                    .GroupBy(h => h.Key, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => string.Join(", ", g.SelectMany(h => h.Value)), StringComparer.OrdinalIgnoreCase);
                var data = await response.Content.ReadAsByteArrayAsync(cts.Token);
                downloadedBytes = (ulong)data.Length;
                if (!response.IsSuccessStatusCode)
                {
                    if (downloadHandler is DownloadHandlerBuffer)
                    {
                        downloadHandler.Receive(data);
                    }
                    Finish(Result.ProtocolError, $"HTTP/1.1 {responseCode} {response.ReasonPhrase}");
                    return;
                }
                var failure = downloadHandler?.Receive(data);
                Finish(failure == null ? Result.Success : Result.DataProcessingError, failure);
            }
            catch (OperationCanceledException)
            {
                Finish(Result.ConnectionError, "Request timeout");
            }
            catch (Exception e)
            {
                Finish(Result.ConnectionError, "Cannot connect to destination host (" + e.Message + ")");
            }
        }

        private void Finish(Result r, string err)
        {
            result = r;
            error = err;
            _done = true;
        }

        public string GetResponseHeader(string name) => _headers != null && _headers.TryGetValue(name, out var v) ? v : null;

        public Dictionary<string, string> GetResponseHeaders() => _headers == null ? null : new Dictionary<string, string>(_headers, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// This Dispose does nothing, while Unity's releases the native request and, by default,
        /// its download handler too.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }
        public override bool isDone => webRequest.isDone;
    }

    public abstract class DownloadHandler : IDisposable
    {
        protected byte[] bytes;

        public virtual byte[] data => bytes;

        // Takes the response body; returns an error text when the data cannot be used.
        internal virtual string Receive(byte[] body)
        {
            bytes = body;
            return null;
        }

        /// <summary>
        /// This Dispose is empty, while Unity's frees the native buffer behind the handler.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
