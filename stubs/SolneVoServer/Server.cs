// A plain stand-in for the SolneVo web server: a game's server, not rebuilt.
// This file holds the HTTP side: the listener, form parsing, the action table,
// avatar/flag images, the Pushwoosh push API, the ESP endpoint and referral links.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace SolneVoServer
{
    public class ApiError : Exception
    {
        public ApiError(string message) : base(message)
        {
        }
    }

    // One form request: its fields, the caller's address and (for session actions) the caller.
    public class Call
    {
        public Dictionary<string, string> Form;
        public string Ip;
        public Member Me;

        public string Str(string name)
        {
            string v;
            return Form.TryGetValue(name, out v) ? v : string.Empty;
        }

        // A value the client passed through WWW.EscapeURL before the form escaped it again.
        public string Twice(string name)
        {
            return WebUtility.UrlDecode(Str(name));
        }

        public bool Has(string name)
        {
            return Form.ContainsKey(name);
        }

        public int Int(string name)
        {
            int v;
            if (!int.TryParse(Str(name).Trim(), out v))
            {
                throw new ApiError("Invalid " + name);
            }
            return v;
        }

        public int Int(string name, int def)
        {
            int v;
            return int.TryParse(Str(name).Trim(), out v) ? v : def;
        }
    }

    public partial class Server : IDisposable
    {
        static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAYAAADED76LAAAADUlEQVR42mNgGAUgAAABCAABXbcZDQAAAABJRU5ErkJggg==");

        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        readonly int requestedPort;
        readonly Dictionary<string, Func<Call, JsonNode>> sessionActions = new Dictionary<string, Func<Call, JsonNode>>();
        readonly Dictionary<string, Func<Call, JsonNode>> openActions = new Dictionary<string, Func<Call, JsonNode>>();
        HttpListener listener;

        public ServerState State { get; private set; }
        public int Port { get; private set; }
        public bool AllowPurchases { get; set; }

        public string Url => "http://127.0.0.1:" + Port + "/";

        public Server(int port, string dataFile)
        {
            requestedPort = port;
            State = ServerState.Load(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
            RegisterActions();
        }

        public void Start()
        {
            for (int attempt = 0; ; attempt++)
            {
                int port = requestedPort != 0 ? requestedPort : FreePort();
                HttpListener l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try
                {
                    l.Start();
                }
                catch (HttpListenerException)
                {
                    l.Close();
                    if (requestedPort != 0 || attempt >= 10)
                    {
                        throw;
                    }
                    continue;
                }
                listener = l;
                Port = port;
                break;
            }
            Task.Run(AcceptLoop);
        }

        public void Stop()
        {
            HttpListener l = listener;
            listener = null;
            if (l != null)
            {
                try
                {
                    l.Stop();
                    l.Close();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        public void Dispose()
        {
            Stop();
        }

        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task AcceptLoop()
        {
            HttpListener l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await l.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            HttpListenerResponse res = ctx.Response;
            try
            {
                string path = req.Url.AbsolutePath;
                string ip = ClientIp(req);
                int status = 200;
                string type = "application/json";
                byte[] body;
                if (req.HttpMethod == "GET" && (path.StartsWith("/uploads/") || path.StartsWith("/remote/img/")))
                {
                    type = "image/png";
                    body = BlankPng;
                }
                else if (req.HttpMethod == "GET" && path.StartsWith("/ref/"))
                {
                    type = "text/plain";
                    string text;
                    lock (State)
                    {
                        text = FollowReferral(path.Substring(5).Trim('/'), ip, req.UserAgent, req.QueryString["software"], out status);
                    }
                    body = Encoding.UTF8.GetBytes(text);
                }
                else if (req.HttpMethod == "POST")
                {
                    string text;
                    using (StreamReader reader = new StreamReader(req.InputStream, Encoding.UTF8))
                    {
                        text = reader.ReadToEnd();
                    }
                    string answer = Handle(text, ip, req.UserAgent, out type);
                    body = Encoding.UTF8.GetBytes(answer);
                }
                else
                {
                    status = 404;
                    type = "text/plain";
                    body = Encoding.UTF8.GetBytes("Not found");
                }
                res.StatusCode = status;
                res.ContentType = type;
                res.ContentLength64 = body.Length;
                res.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                try
                {
                    byte[] body = Encoding.UTF8.GetBytes(e.Message);
                    res.StatusCode = 500;
                    res.ContentType = "text/plain";
                    res.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try
                {
                    res.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        static string ClientIp(HttpListenerRequest req)
        {
            string forwarded = req.Headers["X-Forwarded-For"];
            if (!string.IsNullOrEmpty(forwarded))
            {
                return forwarded.Split(',')[0].Trim();
            }
            return req.RemoteEndPoint.Address.ToString();
        }

        string Handle(string body, string ip, string userAgent, out string type)
        {
            type = "application/json";
            lock (State)
            {
                // Pushwoosh serves createMessage at its own API path. Here any POST body that
                // starts with a brace is taken as that call, whatever the request path, and
                // everything else falls through to form handling.
                if (body.TrimStart().StartsWith("{"))
                {
                    return Serialize(PushApi(body));
                }
                Call call = new Call { Form = ParseForm(body), Ip = ip };
                if (call.Has("act"))
                {
                    return Serialize(Esp(call));
                }
                if (!State.GameIds.Contains(call.Str("GameID")))
                {
                    return Serialize(Error("The game ID is not valid."));
                }
                string action = call.Str("fginit2");
                if (action == "esp-allowed")
                {
                    type = "text/plain";
                    Member m = State.Members.FirstOrDefault(x => !x.IsAi && string.Equals(x.Username, call.Str("Username"), StringComparison.OrdinalIgnoreCase));
                    return m != null && m.EspLeader ? "true" : "false";
                }
                Func<Call, JsonNode> run;
                try
                {
                    if (openActions.TryGetValue(action, out run))
                    {
                        return Serialize(run(call));
                    }
                    if (!sessionActions.TryGetValue(action, out run))
                    {
                        return Serialize(Error("Unknown action"));
                    }
                    Session s = State.Sessions.FirstOrDefault(x => x.Sid == call.Str("sid"));
                    call.Me = s == null ? null : State.FindMember(s.Mid);
                    if (call.Me == null)
                    {
                        return Serialize(Error("Invalid session"));
                    }
                    return Serialize(run(call));
                }
                catch (ApiError e)
                {
                    return Serialize(Error(e.Message));
                }
            }
        }

        static Dictionary<string, string> ParseForm(string body)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                form[name] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return form;
        }

        static string Serialize(JsonNode node)
        {
            return node == null ? "null" : node.ToJsonString(JsonOptions);
        }

        static JsonObject Error(string message)
        {
            return new JsonObject { ["error"] = message };
        }

        static JsonObject Success()
        {
            return new JsonObject { ["success"] = true };
        }

        // Pushwoosh createMessage: {"request":{"application","auth","notifications":[{"content","devices"}]}}
        JsonNode PushApi(string body)
        {
            JsonNode request;
            try
            {
                request = JsonNode.Parse(body)?["request"];
            }
            catch (JsonException)
            {
                request = null;
            }
            if (request == null || !(request["notifications"] is JsonArray))
            {
                return new JsonObject { ["status_code"] = 210, ["status_message"] = "Invalid request" };
            }
            string application = (string)request["application"] ?? string.Empty;
            string auth = (string)request["auth"] ?? string.Empty;
            // Pushwoosh checks the auth token against the application and rejects a wrong one.
            // This stub accepts any pair of non-empty strings.
            if (application.Length == 0 || auth.Length == 0)
            {
                return new JsonObject { ["status_code"] = 210, ["status_message"] = "Invalid application or auth" };
            }
            JsonArray ids = new JsonArray();
            foreach (JsonNode n in (JsonArray)request["notifications"])
            {
                PushNotice notice = new PushNotice
                {
                    Id = State.NewId().ToString("X8"),
                    Content = n?["content"]?.ToString() ?? string.Empty
                };
                if (n?["devices"] is JsonArray devices)
                {
                    notice.Devices.AddRange(devices.Select(d => d?.ToString()).Where(d => !string.IsNullOrEmpty(d)));
                }
                // Pushwoosh requires send_date and would deliver the notification to the listed
                // devices. This stub ignores every field but content and devices, and only stores
                // and prints the notice.
                State.Pushes.Add(notice);
                Console.WriteLine("push " + notice.Id + ": \"" + notice.Content + "\" to " + string.Join(", ", notice.Devices));
                ids.Add(notice.Id);
            }
            return new JsonObject
            {
                ["status_code"] = 200,
                ["status_message"] = "OK",
                ["response"] = new JsonObject { ["Messages"] = ids }
            };
        }

        // A visitor following a member's referral link: remembered for the visitor's IP.
        string FollowReferral(string mid, string ip, string userAgent, string software, out int status)
        {
            Member m = State.FindHuman(mid);
            if (m == null)
            {
                status = 404;
                return "Unknown referrer";
            }
            status = 200;
            State.Referrals.Add(new Referral
            {
                ReferrerMid = m.Mid,
                Ip = ip,
                UserAgent = userAgent ?? string.Empty,
                Software = string.IsNullOrEmpty(software) ? "SolneVo" : software,
                Created = State.Now
            });
            return "You were invited by " + m.Name + ". Install the game to play with them.";
        }

        JsonNode Esp(Call c)
        {
            if (c.Str("act") != "get-last-redirected-software-visitor-by-ip")
            {
                return Error("Unknown act");
            }
            Referral r = State.Referrals.LastOrDefault(x => x.Ip == c.Ip);
            Member m = r == null ? null : State.FindMember(r.ReferrerMid);
            if (m == null)
            {
                return new JsonObject { ["result"] = false, ["info"] = new JsonObject() };
            }
            string ua = r.UserAgent;
            string device = ua.Contains("Android") ? "Android" : ua.Contains("iPhone") ? "iPhone" : ua.Contains("iPad") ? "iPad" : "Desktop";
            string os = ua.Contains("Android") ? "Android" : ua.Contains("iPhone") || ua.Contains("iPad") ? "iOS"
                : ua.Contains("Windows") ? "Windows" : ua.Contains("Mac OS") ? "macOS" : ua.Contains("Linux") ? "Linux" : "Unknown";
            return new JsonObject
            {
                ["result"] = true,
                ["info"] = new JsonObject
                {
                    ["ReferrerID"] = m.Mid.ToString(),
                    ["ReferrerUsername"] = m.Username,
                    ["ReferrerName"] = m.Name,
                    ["ReferrerAvatar"] = m.Avatar,
                    ["UserAgent"] = ua,
                    ["Device"] = device,
                    ["OS"] = os,
                    ["Software"] = r.Software,
                    ["Date"] = r.Created.ToString(),
                    // no IP geolocation here: every visitor is placed in the default country
                    ["Country"] = "UNITED STATES",
                    ["CountryCode"] = "US",
                    ["InputIP"] = c.Ip,
                    ["FoundIP"] = r.Ip
                }
            };
        }
    }
}
