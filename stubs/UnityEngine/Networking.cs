// Stand-in for the Unity engine, not the engine: UnityWebRequest over HttpClient (a pending
// request is an AsyncOperation that a coroutine waits on) and JsonUtility over System.Text.Json.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AsyncOperation
    {
        volatile bool done;

        public bool isDone { get => done; internal set => done = value; }
    }

    /// <summary>Public fields of the runtime type to JSON and back; missing keys keep field
    /// defaults, and empty text gives the default value.</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// Unlike Unity's JsonUtility, which writes only fields, System.Text.Json here also writes
        /// and reads public properties, and private fields marked SerializeField are left out.
        /// </summary>
        static JsonSerializerOptions options(bool pretty) => new JsonSerializerOptions { IncludeFields = true, WriteIndented = pretty };

        public static string ToJson(object obj, bool prettyPrint = false) => JsonSerializer.Serialize(obj, obj.GetType(), options(prettyPrint));

        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, options(false));
    }
}

namespace UnityEngine.Networking
{
    public class CertificateHandler
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;

        internal bool validate(byte[] certificateData) => ValidateCertificate(certificateData);
    }

    public class UploadHandler
    {
        internal byte[] data;
        public string contentType;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        internal byte[] data;

        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public CertificateHandler certificateHandler;

        readonly string url, method;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;

        /// <summary>Sends in the background; a refused certificate fails it as a network error.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    var handler = new HttpClientHandler();
                    if (certificateHandler != null)
                        handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => certificateHandler.validate(certificate?.RawData);
                    using var client = new HttpClient(handler);
                    var request = new HttpRequestMessage(new HttpMethod(method), url);
                    if (uploadHandler != null)
                    {
                        request.Content = new ByteArrayContent(uploadHandler.data);
                        if (uploadHandler.contentType != null)
                            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
                    }
                    var response = await client.SendAsync(request);
                    responseCode = (long)response.StatusCode;
                    if (downloadHandler != null)
                        downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                    if (isHttpError)
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
                catch (Exception e)
                {
                    isNetworkError = true;
                    error = e.Message;
                }
                operation.isDone = true;
            });
            return operation;
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose also releases the request and, by default, its
        /// attached handlers.
        /// </summary>
        public void Dispose() { }
    }
}
