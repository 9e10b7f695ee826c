// Stand-in of the back-end server and the sign-in server of the add-in, for local runs and tests:
// the HTTP host (HttpListener on 127.0.0.1), the small router (method + path -> handler) and the
// request/response helpers shared by the sign-in side (Auth.cs) and the back end (BackEnd.cs).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    /// <summary>The stand-in server: start it in-process (tests) or from Program (command line).</summary>
    public sealed class Server : IDisposable
    {
        private readonly Router _router = new Router();
        private HttpListener _listener;
        private Task _loop;

        public Server(int port)
        {
            if (port <= 0 || port > 65535) throw new ArgumentOutOfRangeException(nameof(port));
            Port = port;
            BaseUri = new Uri("http://127.0.0.1:" + port + "/");
            Data = Store.CreateSeeded();
            Auth = new AuthService(this);
            BackEnd = new BackEnd(this);
            Auth.Register(_router);
            BackEnd.Register(_router);
        }

        public int Port { get; }
        /// <summary>http://127.0.0.1:{port}/ (with the trailing slash).</summary>
        public Uri BaseUri { get; }
        /// <summary>The in-memory data; tests may read or change it (lock on it while the server runs).</summary>
        public Store Data { get; }
        public AuthService Auth { get; }
        public BackEnd BackEnd { get; }

        /// <summary>Answered as kfo_version by the environment configuration.</summary>
        public string KfoVersion { get; set; } = "1.0.0.0";
        public string KfoDownload { get; set; }
        public string KfoDownloadServer { get; set; }
        /// <summary>Lifetime of the access tokens (expires_in).</summary>
        public int TokenLifetimeSeconds { get; set; } = 3600;
        /// <summary>Upload limit in bytes, sent as the MaxStreamLength profile property; 0 = none.</summary>
        public long MaxStreamLength { get; set; } = 50L * 1024 * 1024;

        /// <summary>The full token endpoint URL (authorityv4_uri).</summary>
        public string TokenUrl => BaseUri + "connect/token";
        /// <summary>The base of the add-in BFF (office_addin_bff_url), without a trailing slash.</summary>
        public string BffUrl => BaseUri + "bff";

        public void Start()
        {
            if (_listener != null) return;
            var listener = new HttpListener();
            listener.Prefixes.Add(BaseUri.ToString());
            try { listener.Start(); }
            catch (Exception)
            {
                try { listener.Abort(); } catch (Exception) { } // e.g. the port is in use
                throw;
            }
            _listener = listener;
            _loop = Task.Run(AcceptLoop);
        }

        public void Stop()
        {
            var l = _listener;
            _listener = null;
            if (l == null) return;
            try { l.Stop(); l.Close(); } catch (Exception) { }
            _loop = null; // the accept loop ends by itself once the listener is closed
        }

        public void Dispose() => Stop();

        private async Task AcceptLoop()
        {
            var listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { break; } // stopped
                _ = Task.Run(() => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            Response response;
            try
            {
                var request = Request.From(ctx.Request);
                response = Dispatch(request);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Stand-in server error: " + ex);
                response = Response.Envelope(false, 500, ex.Message, null, 500);
            }
            try { response.WriteTo(ctx.Response); }
            catch (Exception) { } // client went away
        }

        /// <summary>Routes one request; public so that tests can call the handlers without HTTP.</summary>
        public Response Dispatch(Request request)
        {
            var match = _router.Match(request.Method, request.Path, out var values, out bool pathKnown);
            if (match == null)
                return pathKnown
                    ? Response.Envelope(false, 405, "Method not allowed: " + request.Method + " " + request.Path, null, 405)
                    : Response.Envelope(false, 404, "No route: " + request.Method + " " + request.Path, null, 404);
            request.RouteValues = values;
            try
            {
                lock (Data) return match(request);
            }
            catch (HttpError e)
            {
                return Response.Envelope(false, e.ErrorCode, e.Message, null, e.Status);
            }
        }
    }

    /// <summary>An error answered with an HTTP status (or 200 with IsSuccess=false) and an envelope.</summary>
    public sealed class HttpError : Exception
    {
        public HttpError(int status, int errorCode, string message) : base(message) { Status = status; ErrorCode = errorCode; }
        public int Status { get; }
        public int ErrorCode { get; }
        /// <summary>A domain error: HTTP 200 with IsSuccess=false and this ErrorCode.</summary>
        public static HttpError Domain(int errorCode, string message) => new HttpError(200, errorCode, message);
        public static HttpError BadRequest(string message) => new HttpError(400, 400, message);
        public static HttpError NotFound(string message) => new HttpError(404, 404, message);
    }

    /// <summary>Method + path pattern -> handler; segments compare case-insensitively, "{name}" captures one segment.</summary>
    public sealed class Router
    {
        private readonly List<(string Method, string[] Segments, Func<Request, Response> Handler)> _routes =
            new List<(string, string[], Func<Request, Response>)>();

        public void Add(string method, string pattern, Func<Request, Response> handler) =>
            _routes.Add((method.ToUpperInvariant(), Split(pattern), handler));

        public Func<Request, Response> Match(string method, string path, out Dictionary<string, string> values, out bool pathKnown)
        {
            var segments = Split(path);
            pathKnown = false;
            foreach (var route in _routes)
            {
                var captured = TryMatch(route.Segments, segments);
                if (captured == null) continue;
                pathKnown = true;
                if (route.Method != method.ToUpperInvariant()) continue;
                values = captured;
                return route.Handler;
            }
            values = null;
            return null;
        }

        private static Dictionary<string, string> TryMatch(string[] pattern, string[] segments)
        {
            if (pattern.Length != segments.Length) return null;
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < pattern.Length; i++)
            {
                if (pattern[i].StartsWith("{") && pattern[i].EndsWith("}"))
                    values[pattern[i].Substring(1, pattern[i].Length - 2)] = Uri.UnescapeDataString(segments[i]);
                else if (!string.Equals(pattern[i], segments[i], StringComparison.OrdinalIgnoreCase))
                    return null;
            }
            return values;
        }

        private static string[] Split(string path) => path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>One HTTP request as the handlers see it.</summary>
    public sealed class Request
    {
        public string Method { get; set; } = "GET";
        /// <summary>The path with repeated slashes folded ("API//X" -> "API/X") and no trailing slash.</summary>
        public string Path { get; set; } = "/";
        public Dictionary<string, string> Query { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public NameValueCollection Headers { get; set; } = new NameValueCollection();
        public string ContentType { get; set; }
        public byte[] Body { get; set; } = new byte[0];
        public Dictionary<string, string> RouteValues { get; set; }
        /// <summary>Set by the back end once the bearer token is accepted.</summary>
        public Session Session { get; set; }
        /// <summary>The decoded WKContext header, if any.</summary>
        public JObject Context { get; set; }

        public string BodyText => Encoding.UTF8.GetString(Body);

        public JToken Json()
        {
            var text = BodyText;
            if (string.IsNullOrWhiteSpace(text)) return null;
            try { return JToken.Parse(text); }
            catch (JsonException e) { throw HttpError.BadRequest("The body is not JSON: " + e.Message); }
        }

        public JObject JsonObject()
        {
            var t = Json();
            if (t == null || t.Type == JTokenType.Null) return null;
            return t as JObject ?? throw HttpError.BadRequest("A JSON object was expected");
        }

        public string Q(string name) => Query.TryGetValue(name, out var v) ? v : null;

        public int QInt(string name)
        {
            var v = Q(name);
            if (string.IsNullOrEmpty(v) || !int.TryParse(v, out int i)) throw HttpError.BadRequest("Query parameter '" + name + "' must be an integer");
            return i;
        }

        public static Request From(HttpListenerRequest r)
        {
            var raw = r.RawUrl ?? "/";
            int q = raw.IndexOf('?');
            var path = q < 0 ? raw : raw.Substring(0, q);
            var query = q < 0 ? "" : raw.Substring(q + 1);
            byte[] body;
            using (var ms = new MemoryStream())
            {
                if (r.HasEntityBody) r.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            return new Request
            {
                Method = r.HttpMethod,
                Path = NormalizePath(path),
                Query = ParseForm(query),
                Headers = r.Headers,
                ContentType = r.ContentType,
                Body = body,
            };
        }

        public static string NormalizePath(string path)
        {
            path = Regex.Replace(path ?? "/", "/{2,}", "/");
            if (path.Length > 1) path = path.TrimEnd('/');
            return path.StartsWith("/") ? path : "/" + path;
        }

        /// <summary>Parses "a=1&amp;b=x+y" (query strings and form bodies); keys are case-insensitive.</summary>
        public static Dictionary<string, string> ParseForm(string text)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (text ?? "").Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
                if (!result.ContainsKey(key)) result[key] = value;
            }
            return result;
        }

        private static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
    }

    /// <summary>One HTTP response.</summary>
    public sealed class Response
    {
        public int Status { get; set; } = 200;
        public string ContentType { get; set; } = "application/json; charset=utf-8";
        public byte[] Body { get; set; } = new byte[0];
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public string BodyText => Encoding.UTF8.GetString(Body);

        public static Response Json(object value, int status = 200) => new Response
        {
            Status = status,
            Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)),
        };

        /// <summary>The WKResponse envelope: IsSuccess, ErrorCode, ErrorMessage, and Content when it succeeded (a refusal
        /// has none, so a number-valued answer is not read from null).</summary>
        public static Response Envelope(bool isSuccess, int errorCode, string errorMessage, object content, int status = 200)
        {
            var envelope = new JObject { ["IsSuccess"] = isSuccess, ["ErrorCode"] = errorCode, ["ErrorMessage"] = errorMessage };
            if (isSuccess)
                envelope["Content"] = content == null ? JValue.CreateNull() : JToken.FromObject(content);
            return Json(envelope, status);
        }

        public static Response Bytes(byte[] bytes, string contentType) => new Response { Body = bytes, ContentType = contentType };

        public static Response Redirect(string location)
        {
            var r = new Response { Status = 302, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes("Redirecting to " + location) };
            r.Headers["Location"] = location;
            return r;
        }

        public void WriteTo(HttpListenerResponse r)
        {
            r.StatusCode = Status;
            r.ContentType = ContentType;
            foreach (var h in Headers)
            {
                if (h.Key == "Location") r.RedirectLocation = h.Value;
                else r.AddHeader(h.Key, h.Value);
            }
            r.ContentLength64 = Body.Length;
            r.OutputStream.Write(Body, 0, Body.Length);
            r.OutputStream.Close();
        }
    }

    /// <summary>A part of a multipart/form-data body.</summary>
    public sealed class FormPart
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public byte[] Data { get; set; }
        public string Text => Encoding.UTF8.GetString(Data);
    }

    public static class Multipart
    {
        /// <summary>Splits a multipart/form-data body into its parts (name, file name, bytes).</summary>
        public static List<FormPart> Parse(byte[] body, string contentType)
        {
            var m = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            bool isMultipart = contentType != null && contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase);
            if (!isMultipart || !m.Success)
                throw HttpError.BadRequest("multipart/form-data with a boundary was expected");
            var latin1 = Encoding.GetEncoding(28591); // one char per byte, so indexes match the body
            string text = latin1.GetString(body);
            string delimiter = "--" + m.Groups[1].Value;
            var parts = new List<FormPart>();
            int pos = text.IndexOf(delimiter, StringComparison.Ordinal);
            while (pos >= 0)
            {
                pos += delimiter.Length;
                if (text.Length >= pos + 2 && text.Substring(pos, 2) == "--") break; // closing delimiter
                int headerStart = text.IndexOf("\r\n", pos, StringComparison.Ordinal) + 2;
                int headerEnd = text.IndexOf("\r\n\r\n", headerStart, StringComparison.Ordinal);
                if (headerStart < 2 || headerEnd < 0) break;
                int next = text.IndexOf("\r\n" + delimiter, headerEnd + 4, StringComparison.Ordinal);
                if (next < 0) break;
                var part = new FormPart();
                foreach (var line in text.Substring(headerStart, headerEnd - headerStart).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int colon = line.IndexOf(':');
                    if (colon < 0) continue;
                    string name = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                    if (name.Equals("Content-Disposition", StringComparison.OrdinalIgnoreCase))
                    {
                        part.Name = Param(value, "name");
                        part.FileName = Param(value, "filename");
                    }
                    else if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) part.ContentType = value;
                }
                int dataStart = headerEnd + 4;
                part.Data = new byte[next - dataStart];
                Buffer.BlockCopy(body, dataStart, part.Data, 0, part.Data.Length);
                parts.Add(part);
                pos = next + 2;
            }
            return parts;
        }

        private static string Param(string header, string name)
        {
            var m = Regex.Match(header, "(?:^|;)\\s*" + name + "=(\"([^\"]*)\"|([^;]*))", RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            return m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value.Trim();
        }
    }

    /// <summary>Case-insensitive readers over the JSON the client sends (Newtonsoft default names).</summary>
    public static class J
    {
        public static JToken Get(JObject o, params string[] names)
        {
            if (o == null) return null;
            foreach (var n in names)
            {
                var t = o.GetValue(n, StringComparison.OrdinalIgnoreCase);
                if (t != null && t.Type != JTokenType.Null && t.Type != JTokenType.Undefined) return t;
            }
            return null;
        }

        public static string Str(JObject o, params string[] names) => Get(o, names)?.ToString();

        public static int Int(JObject o, params string[] names)
        {
            var t = Get(o, names);
            if (t == null) return 0;
            if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float) return t.Value<int>();
            return int.TryParse(t.ToString(), out int i) ? i : 0;
        }

        public static double Dbl(JObject o, params string[] names)
        {
            var t = Get(o, names);
            if (t == null) return 0;
            if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float) return t.Value<double>();
            return double.TryParse(t.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d) ? d : 0;
        }

        public static bool Bool(JObject o, params string[] names)
        {
            var t = Get(o, names);
            if (t == null) return false;
            if (t.Type == JTokenType.Boolean) return t.Value<bool>();
            return bool.TryParse(t.ToString(), out bool b) && b;
        }

        public static DateTime? Date(JObject o, params string[] names)
        {
            var t = Get(o, names);
            if (t == null) return null;
            if (t.Type == JTokenType.Date) return t.Value<DateTime>();
            return DateTime.TryParse(t.ToString(), System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.RoundtripKind, out DateTime d) ? d : (DateTime?)null;
        }

        public static JObject Obj(JObject o, params string[] names) => Get(o, names) as JObject;
    }
}
