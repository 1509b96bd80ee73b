// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking), written for this project; not
// Unity's code. It sends real HTTP with HttpClient on a background task. WEB_HOST_MAP
// ("host=127.0.0.1:port", comma-separated) points a host name at this machine.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// A thread-pool task sends the request through one shared HttpClient, sets responseCode,
    /// handler text, error and result, then marks the operation done; callers poll isDone first.
    /// </summary>
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        volatile bool done;
        public override bool isDone { get => done; internal set => done = value; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        /// <summary>
        /// Every request times out after five seconds in this stub, giving ConnectionError, unlike
        /// Unity, whose timeout defaults to 0, meaning no limit.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        readonly CancellationTokenSource cancel = new CancellationTokenSource();

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        /// <summary>Starts the request; the operation's isDone turns true when it has an answer or failed.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    using HttpResponseMessage response = await client.SendAsync(new HttpRequestMessage(new HttpMethod(method), MappedUrl(url)), cancel.Token);
                    responseCode = (long)response.StatusCode;
                    string body = await response.Content.ReadAsStringAsync(cancel.Token);
                    if (downloadHandler != null) downloadHandler.text = body;
                    bool ok = response.IsSuccessStatusCode;
                    error = ok ? null : $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                    result = ok ? Result.Success : Result.ProtocolError;
                }
                catch (Exception e)
                {
                    error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host: " + e.Message;
                    result = Result.ConnectionError;
                }
                op.isDone = true;
            });
            return op;
        }

        /// <summary>A host named in WEB_HOST_MAP is sent to http://ADDRESS/ with the same path and query.</summary>
        static Uri MappedUrl(string url)
        {
            var uri = new Uri(url);
            foreach (string entry in (Environment.GetEnvironmentVariable("WEB_HOST_MAP") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = entry.Split('=', 2);
                if (pair.Length == 2 && string.Equals(pair[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase))
                    return new Uri("http://" + pair[1].Trim() + uri.PathAndQuery);
            }
            return uri;
        }

        public void Dispose() => cancel.Cancel();
    }
}
