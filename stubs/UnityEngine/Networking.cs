// Stand-in for Unity's web requests (UnityEngine.Networking.UnityWebRequest, WWWForm, WWW): real HTTP through one HttpClient that honours http_proxy and https_proxy.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    /// <summary>The body of an answer, kept whole.</summary>
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data = Array.Empty<byte>();
        public byte[] data => m_Data;
        /// <summary>The body decoded as UTF-8.</summary>
        public string text => Encoding.UTF8.GetString(m_Data);
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }

    /// <summary>Done, on the main thread at the start of a later frame, when the request has finished.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    /// <summary>
    /// Sent asynchronously through one shared HttpClient (whose default proxy is read from http_proxy and
    /// https_proxy; a server certificate is checked as the system does, see IsTrusted); the
    /// results appear on the main thread. A failed connection sets isNetworkError, an HTTP 4xx/5xx answer
    /// sets isHttpError; both set error.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler { SslOptions = { RemoteCertificateValidationCallback = IsTrusted } });

        /// <summary>Trusted as the system decides; a certificate whose only fault is an unknown root is also
        /// trusted when it chains to one in the file that the standard setting SSL_CERT_FILE names.</summary>
        private static bool IsTrusted(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            string file = Environment.GetEnvironmentVariable("SSL_CERT_FILE");
            if (errors != SslPolicyErrors.RemoteCertificateChainErrors || string.IsNullOrEmpty(file) || !File.Exists(file)) return errors == SslPolicyErrors.None;
            using (var own = new X509Chain())
            {
                own.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                own.ChainPolicy.CustomTrustStore.ImportFromPemFile(file);
                own.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return own.Build((X509Certificate2)certificate);
            }
        }

        private byte[] m_Body;
        private string m_ContentType;
        private UnityWebRequestAsyncOperation m_Operation;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET);

        /// <summary>Posts the form's fields as application/x-www-form-urlencoded.</summary>
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST);
            r.m_Body = formData?.data ?? Array.Empty<byte>();
            r.m_ContentType = formData != null ? formData.headers["Content-Type"] : WWWForm.k_ContentType;
            return r;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) return m_Operation;
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            var message = new HttpRequestMessage(new HttpMethod(method), url);
            if (m_Body != null)
            {
                message.Content = new ByteArrayContent(m_Body);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", m_ContentType);
            }
            Task.Run(async () =>
            {
                long code = 0; byte[] body = Array.Empty<byte>(); string reason = null; Exception failure = null;
                try
                {
                    using (HttpResponseMessage response = await s_Client.SendAsync(message).ConfigureAwait(false))
                    {
                        code = (long)response.StatusCode;
                        reason = response.ReasonPhrase;
                        body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    }
                }
                catch (Exception e) { failure = e; }
                finally { message.Dispose(); }
                EngineLoop.RunOnMainThread(() => Finish(code, reason, body, failure));
            });
            return m_Operation;
        }

        private void Finish(long code, string reason, byte[] body, Exception failure)
        {
            if (failure != null)
            {
                isNetworkError = true;
                error = NetworkError(failure);
            }
            else
            {
                responseCode = code;
                downloadHandler.m_Data = body;
                if (code >= 400)
                {
                    isHttpError = true;
                    error = $"HTTP/1.1 {code} {reason ?? ((HttpStatusCode)code).ToString()}";
                }
            }
            downloadHandler.isDone = true;
            isDone = true;
            m_Operation.Complete();
        }

        private static string NetworkError(Exception e)
        {
            if (e is TaskCanceledException || e is TimeoutException) return "Request timeout";
            if (e is HttpRequestException h)
            {
                switch (h.HttpRequestError)
                {
                    case HttpRequestError.NameResolutionError: return "Cannot resolve destination host";
                    case HttpRequestError.ConnectionError:
                    case HttpRequestError.ProxyTunnelError:
                    case HttpRequestError.SecureConnectionError: return "Cannot connect to destination host";
                }
                if (h.InnerException is SocketException) return "Cannot connect to destination host";
                if (h.InnerException is IOException) return "Request aborted";
            }
            return e.GetBaseException().Message;
        }

        public void Dispose() => downloadHandler?.Dispose();
    }
}

namespace UnityEngine
{
    /// <summary>Form fields, encoded as application/x-www-form-urlencoded in UTF-8.</summary>
    public class WWWForm
    {
        internal const string k_ContentType = "application/x-www-form-urlencoded";
        private readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", k_ContentType } };

        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var f in m_Fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(WebUtility.UrlEncode(f.Key)).Append('=').Append(WebUtility.UrlEncode(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }

    /// <summary>The older web request, a GET; a coroutine yielding it waits until it is done.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly UnityWebRequest m_Request;

        public WWW(string url)
        {
            m_Request = UnityWebRequest.Get(url);
            m_Request.SendWebRequest();
        }

        public override bool keepWaiting => !m_Request.isDone;
        /// <summary>Null on success; the failure, or "404 Not Found" for an HTTP error.</summary>
        public string error
        {
            get
            {
                if (!m_Request.isDone) return null;
                if (m_Request.isNetworkError) return m_Request.error;
                if (m_Request.isHttpError) return m_Request.error.Substring("HTTP/1.1 ".Length);
                return null;
            }
        }
        public string text => m_Request.isDone ? m_Request.downloadHandler.text : "";

        public void Dispose() => m_Request.Dispose();
    }
}
