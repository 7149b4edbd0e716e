// Stand-in for the Unity engine (UnityEngine.Networking): UnityWebRequest GETs over a real HttpClient, for running the project's code outside Unity.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    /// <summary>Done when the HTTP request has finished (the loop polls it each frame).</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly Task request;

        internal UnityWebRequestAsyncOperation(Task request)
        {
            this.request = request;
        }

        public override bool isDone => request.IsCompleted;
    }

    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        private UnityWebRequest(string url)
        {
            this.url = url;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public string url { get; }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        /// <summary>The request could not reach the server (or was cut off).</summary>
        public bool isNetworkError { get; private set; }

        /// <summary>The server answered with an error status (4xx, 5xx).</summary>
        public bool isHttpError { get; private set; }

        public string error { get; private set; }

        public long responseCode { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation(Fetch());

        private async Task Fetch()
        {
            try
            {
                using HttpResponseMessage response = await client.GetAsync(url, cancellation.Token).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                downloadHandler.text = await response.Content.ReadAsStringAsync(cancellation.Token).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    isHttpError = true;
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception exception)
            {
                isNetworkError = true;
                error = exception.Message;
            }
        }

        public void Dispose() => cancellation.Cancel();
    }
}
