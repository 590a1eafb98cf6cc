// Stand-in for the Podium web service (the real one can't be had here): a small HTTP server on
// 127.0.0.1 that serves every call the add-in makes from the data folder it ships.
//
// Sign-in is a plain stand-in too. Password: POST /api/auth/login {email, password} is checked
// against data/users.json. Microsoft SSO: there is no Microsoft here and no browser, so the broker
// does silent authorization (OpenID Connect prompt=none) for the account of the login hint, as if
// that account were already signed in to Microsoft:
//   GET  /api/auth/sso/microsoft/authorize?login_hint&redirect_uri&state  -> 302 redirect_uri?code&state
//        (a user marked "microsoft" in users.json; no hint: the first such user; none: ?error=login_required)
//   POST /api/auth/sso/microsoft/token {code, redirectUri}                 -> the session (code used once)
// Both answer {idToken, email, tenantInfo{tenantId, environment, baseUrl}}: the ID token is an
// unsigned JWT (alg "none"; claims sub, email, roles) and baseUrl is this server's own address.
// Every other call needs "Authorization: Bearer <an ID token this server issued>".
//
// The AccessBuilding component is a licence gate: it always answers enabled=false; nothing here
// changes that. Scenario events are kept in memory (Events) so that a test can read what arrived.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PodiumServer
{
    public sealed class Server : IDisposable
    {
        public const string AccessBuildingMessage =
            "Building access is not part of your licence. Please get in touch with the Podium team.";

        private readonly string _dataDir;
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, JObject> _tokens = new ConcurrentDictionary<string, JObject>();
        private readonly ConcurrentDictionary<string, (JObject User, string RedirectUri)> _codes =
            new ConcurrentDictionary<string, (JObject, string)>();
        private readonly ConcurrentQueue<JObject> _events = new ConcurrentQueue<JObject>();

        /// <param name="dataDir">The data folder (users.json, projects.json, scenarios.json, models/, mapper-config.json).</param>
        /// <param name="port">The port on 127.0.0.1; 0 takes a free one.</param>
        public Server(string dataDir, int port = 0)
        {
            _dataDir = dataDir;
            Port = port != 0 ? port : FreePort();
        }

        public int Port { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}";

        /// <summary>The scenario events received, oldest first.</summary>
        public IReadOnlyList<JObject> Events => _events.ToArray();

        public Server Start()
        {
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "PodiumServer" }.Start();
            return this;
        }

        public void Stop()
        {
            if (_listener.IsListening)
                _listener.Stop();
            _listener.Close();
        }

        public void Dispose() => Stop();

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }
                Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string verb = request.HttpMethod;
            try
            {
                if (verb == "POST" && path == "/api/auth/login")
                    Login(request, response);
                else if (verb == "GET" && path == "/api/auth/sso/microsoft/authorize")
                    Authorize(request, response);
                else if (verb == "POST" && path == "/api/auth/sso/microsoft/token")
                    Token(request, response);
                else if (!IsSignedIn(request))
                    Send(response, 401, Message("Missing or unknown bearer token."));
                else if (verb == "POST" && path == "/api/env/scenario/projects/v1/fetch")
                    Send(response, 200, FetchProjects(ReadBody(request)));
                else if (verb == "GET" && Match(path, @"^/api/env/scenario/projects/([^/]+)/scenarios$", out var project))
                    Scenarios(project, response);
                else if (verb == "GET" && Match(path, @"^/api/cubs/modelruntime/v1/models/([^/]+)$", out var modelId))
                    Model(modelId, response);
                else if (verb == "GET" && path == "/api/tenancy/appconfig/apps/ENVISION/pages/Building/components")
                    Send(response, 200, new JArray(Components()));
                else if (verb == "GET" && Match(path, @"^/api/tenancy/appconfig/apps/ENVISION/pages/Building/components/([^/]+)$", out var name))
                    Component(name, response);
                else if (verb == "POST" && path == "/api/env/scenario/events")
                    Event(ReadBody(request), response);
                else
                    Send(response, 404, Message($"No route for {verb} {path}."));
            }
            catch (Exception ex)
            {
                Send(response, 500, Message(ex.Message));
            }
        }

        // ---- sign-in ----

        private void Login(HttpListenerRequest request, HttpListenerResponse response)
        {
            var body = ReadBody(request);
            var user = Users().FirstOrDefault(u =>
                string.Equals((string)u["email"], (string)body["email"], StringComparison.OrdinalIgnoreCase)
                && u["password"]?.Type == JTokenType.String
                && (string)u["password"] == (string)body["password"]);

            if (user == null)
                Send(response, 401, Message("Invalid email or password."));
            else
                Send(response, 200, Session(user));
        }

        private void Authorize(HttpListenerRequest request, HttpListenerResponse response)
        {
            string hint = request.QueryString["login_hint"];
            string redirectUri = request.QueryString["redirect_uri"];
            if (string.IsNullOrWhiteSpace(redirectUri))
            {
                Send(response, 400, Message("redirect_uri is required."));
                return;
            }

            var user = Users().FirstOrDefault(u => (bool?)u["microsoft"] == true
                && (string.IsNullOrWhiteSpace(hint) || string.Equals((string)u["email"], hint.Trim(), StringComparison.OrdinalIgnoreCase)));

            var query = HttpUtility.ParseQueryString(string.Empty);
            if (user == null)
            {
                query["error"] = "login_required";
                query["error_description"] = $"No Microsoft account is signed in for '{hint}'.";
            }
            else
            {
                string code = Guid.NewGuid().ToString("N");
                _codes[code] = (user, redirectUri);
                query["code"] = code;
            }
            query["state"] = request.QueryString["state"];

            response.Redirect(redirectUri + "?" + query);
            response.Close();
        }

        private void Token(HttpListenerRequest request, HttpListenerResponse response)
        {
            var body = ReadBody(request);
            if (_codes.TryRemove((string)body["code"] ?? string.Empty, out var grant) && grant.RedirectUri == (string)body["redirectUri"])
                Send(response, 200, Session(grant.User));
            else
                Send(response, 400, Message("invalid_grant: the code is unknown, used or for another redirect_uri."));
        }

        private JObject Session(JObject user)
        {
            var tenant = (JObject)Data("users.json")["tenant"];
            var claims = new JObject
            {
                ["iss"] = BaseUrl,
                ["sub"] = user["id"],
                ["email"] = user["email"],
                ["roles"] = user["roles"] ?? new JArray(),
                ["iat"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["jti"] = Guid.NewGuid().ToString("N")
            };
            string idToken = Base64Url(new JObject { ["alg"] = "none", ["typ"] = "JWT" }) + "." + Base64Url(claims) + ".";
            _tokens[idToken] = user;

            return new JObject
            {
                ["idToken"] = idToken,
                ["email"] = user["email"],
                ["tenantInfo"] = new JObject
                {
                    ["tenantId"] = tenant["tenantId"],
                    ["environment"] = tenant["environment"],
                    ["baseUrl"] = BaseUrl
                }
            };
        }

        private bool IsSignedIn(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"] ?? string.Empty;
            return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                && _tokens.ContainsKey(header.Substring("Bearer ".Length).Trim());
        }

        private static string Base64Url(JObject json) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(json.ToString(Formatting.None)))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');

        // ---- projects, scenarios, models ----

        /// <summary>
        /// Filters AND together, the values of one filter OR together, an empty value list filters
        /// nothing. owner: a contributor of type "owner"; name: contains (any case); other keys:
        /// the project field equals a value (any case). sort "field [asc|desc]" orders by the
        /// field's text (ISO dates sort as dates); page is 1-based.
        /// </summary>
        private JObject FetchProjects(JObject payload)
        {
            IEnumerable<JObject> projects = ((JArray)Data("projects.json")).Cast<JObject>();

            foreach (var filter in payload["filters"] ?? new JArray())
            {
                string key = (string)filter["key"];
                var values = (filter["values"] ?? new JArray()).Select(v => (string)v).ToList();
                if (string.IsNullOrEmpty(key) || values.Count == 0)
                    continue;

                projects = projects.Where(p => key switch
                {
                    "owner" => (p["contributors"] ?? new JArray()).Any(c => (string)c["type"] == "owner" && values.Contains((string)c["userId"])),
                    "name" => values.Any(v => ((string)p["name"] ?? string.Empty).Contains(v, StringComparison.OrdinalIgnoreCase)),
                    _ => values.Contains((string)p[key] ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                }).ToList();
            }

            var sort = ((string)payload["sort"] ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (sort.Length > 0)
            {
                projects = sort.Length > 1 && sort[1].Equals("desc", StringComparison.OrdinalIgnoreCase)
                    ? projects.OrderByDescending(p => (string)p[sort[0]], StringComparer.OrdinalIgnoreCase)
                    : projects.OrderBy(p => (string)p[sort[0]], StringComparer.OrdinalIgnoreCase);
            }

            var all = projects.ToList();
            int page = Math.Max(1, (int?)payload["page"] ?? 1);
            int perPage = Math.Max(1, (int?)payload["perPage"] ?? 20);

            return new JObject
            {
                ["data"] = new JArray(all.Skip((page - 1) * perPage).Take(perPage)),
                ["metadata"] = new JObject
                {
                    ["page"] = page,
                    ["recordsPerPage"] = perPage,
                    ["totalPages"] = (all.Count + perPage - 1) / perPage,
                    ["totalRecords"] = all.Count
                }
            };
        }

        private void Scenarios(string projectId, HttpListenerResponse response)
        {
            bool known = ((JArray)Data("projects.json")).Any(p => string.Equals((string)p["id"], projectId, StringComparison.OrdinalIgnoreCase));
            if (!known)
            {
                Send(response, 404, Message($"Project {projectId} not found."));
                return;
            }

            Send(response, 200, new JArray(((JArray)Data("scenarios.json"))
                .Where(s => string.Equals((string)s["projectId"], projectId, StringComparison.OrdinalIgnoreCase))));
        }

        private void Model(string modelId, HttpListenerResponse response)
        {
            string file = Guid.TryParse(modelId, out var id) ? Path.Combine(_dataDir, "models", id.ToString("D") + ".json") : null;
            bool found = file != null && File.Exists(file);

            Send(response, found ? 200 : 404, new JObject
            {
                ["code"] = found ? 200 : 404,
                ["status"] = found ? 200 : 404,
                ["timestamp"] = DateTimeOffset.UtcNow.ToString("O"),
                ["error"] = found ? null : "Not Found",
                ["message"] = found ? "OK" : $"Model {modelId} not found.",
                ["data"] = found ? Read(file) : null
            });
        }

        // ---- app config, events ----

        private IEnumerable<JObject> Components()
        {
            // AccessBuilding is answered whatever the data folder holds; a missing mapper config
            // leaves out only its own component.
            yield return new JObject
            {
                ["id"] = 12,
                ["appCode"] = "ENVISION",
                ["componentName"] = "AccessBuilding",
                ["pageName"] = "Building",
                ["componentConfig"] = new JObject { ["enabled"] = false, ["disabledMessage"] = AccessBuildingMessage },
                ["roles"] = new JArray()
            };
            if (!File.Exists(Path.Combine(_dataDir, "mapper-config.json")))
                yield break;
            yield return new JObject
            {
                ["id"] = 13,
                ["appCode"] = "ENVISION",
                ["componentName"] = "MapperConfig",
                ["pageName"] = "Building",
                ["componentConfig"] = Data("mapper-config.json"),
                ["roles"] = new JArray()
            };
        }

        private void Component(string name, HttpListenerResponse response)
        {
            var component = Components().FirstOrDefault(c => string.Equals((string)c["componentName"], name, StringComparison.OrdinalIgnoreCase));
            if (component == null)
                Send(response, 404, Message($"Component {name} not found."));
            else
                Send(response, 200, component);
        }

        private void Event(JObject body, HttpListenerResponse response)
        {
            if (string.IsNullOrWhiteSpace((string)body["eventName"]))
            {
                Send(response, 400, Message("eventName is required."));
                return;
            }

            _events.Enqueue(body);
            Send(response, 202, new JObject { ["accepted"] = true });
        }

        // ---- helpers ----

        private IEnumerable<JObject> Users() => ((JArray)Data("users.json")["users"]).Cast<JObject>();

        private JToken Data(string name) => Read(Path.Combine(_dataDir, name));

        private static JToken Read(string file)
        {
            using var reader = new JsonTextReader(new StreamReader(file)) { DateParseHandling = DateParseHandling.None };
            return JToken.ReadFrom(reader);
        }

        private static JObject ReadBody(HttpListenerRequest request)
        {
            using var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8);
            string text = reader.ReadToEnd();
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }

        private static bool Match(string path, string pattern, out string value)
        {
            var match = Regex.Match(path, pattern);
            value = match.Success ? Uri.UnescapeDataString(match.Groups[1].Value) : null;
            return match.Success;
        }

        private static JObject Message(string message) => new JObject { ["message"] = message };

        private static void Send(HttpListenerResponse response, int status, JToken body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
