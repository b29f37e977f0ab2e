// Stand-in for Unity's UnityWebRequest and WWWForm: HttpClient does the HTTP; the reply comes back on the player loop.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequest
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient client = new HttpClient();
        readonly HttpRequestMessage message;

        UnityWebRequest(HttpRequestMessage message) => this.message = message;

        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(new HttpRequestMessage(HttpMethod.Get, uri));

        public static UnityWebRequest Post(string uri, WWWForm form) =>
            new UnityWebRequest(new HttpRequestMessage(HttpMethod.Post, uri) { Content = new FormUrlEncodedContent(form.fields) });

        public void SetRequestHeader(string name, string value) => message.Headers.TryAddWithoutValidation(name, value);

        /// <summary>
        /// Unity throws if one request is sent twice; here a second call resends the same
        /// HttpRequestMessage, which HttpClient refuses, so the result becomes ConnectionError.
        /// </summary>
        public AsyncOperation SendWebRequest()
        {
            var operation = new AsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    using var response = await client.SendAsync(message);
                    downloadHandler.text = await response.Content.ReadAsStringAsync();
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    if (result != Result.Success) error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = e.Message;
                }
                operation.isDone = true;
            });
            return operation;
        }
    }
}
