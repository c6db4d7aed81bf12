// A plain stand-in for the Unity engine: WWW, a real HTTP request made on a background task, and WWWForm.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
        readonly int frame = Time.frameCount;
        volatile bool done;
        byte[] data;
        string failure;

        public WWW(string url) : this(url, (byte[])null, null)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } })
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            headers = new Dictionary<string, string>(headers ?? new Dictionary<string, string>());
            Task sending = Task.Run(() => Send(postData, headers));
            // When Engine.WebAnswersAtOnce is set, the constructor blocks until the reply has
            // arrived or failed, which Unity's WWW never does.
            if (Engine.WebAnswersAtOnce)
            {
                sending.Wait();
            }
        }

        internal WWW(string url, string text, string error)
        {
            this.url = url;
            data = Encoding.UTF8.GetBytes(text ?? "");
            failure = error;
            done = true;
        }

        async Task Send(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                using var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                request.Content = postData == null ? null : new ByteArrayContent(postData);
                foreach (var header in headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    data = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (HttpRequestException e) when (e.InnerException is SocketException s && s.SocketErrorCode == SocketError.HostNotFound)
            {
                failure = "Cannot resolve destination host";
            }
            catch (HttpRequestException)
            {
                failure = "Cannot connect to destination host";
            }
            catch (TaskCanceledException)
            {
                failure = "Request timeout";
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            finally
            {
                done = true;
            }
        }

        public string url { get; }
        // as in Unity, a request is seen done in a later frame than the one that made it
        public override bool keepWaiting => !done || Time.frameCount == frame;
        public string error => done ? failure : null;
        public byte[] bytes => done ? data ?? new byte[0] : new byte[0];
        public string text => done && data != null ? Encoding.UTF8.GetString(data) : "";

        public Texture2D texture
        {
            get
            {
                var result = new Texture2D(2, 2);
                result.LoadImage(bytes);
                return result;
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas Unity's WWW aborts an unfinished request and
        /// frees it; here the background send still runs to its end.
        /// </summary>
        public void Dispose()
        {
        }

        public static string EscapeURL(string s)
        {
            var result = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                result.Append(b == ' ' ? "+" : b < 32 || b > 126 || Forbidden.IndexOf((char)b) >= 0 ? "%" + b.ToString("x2") : ((char)b).ToString());
            }
            return result.ToString();
        }
    }

    public class WWWForm
    {
        readonly StringBuilder fields = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (fields.Length > 0)
            {
                fields.Append('&');
            }
            fields.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value ?? ""));
        }

        public byte[] data => Encoding.UTF8.GetBytes(fields.ToString());
    }
}
