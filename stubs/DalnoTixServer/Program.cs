// Stand-in for the DalnoTix server: a small working replacement that answers the routes that
// src/DalnoTixWebClient.cs calls, in the JSON shapes the client parses. Its configuration (server
// product, licence, plugin settings, invitation template, users) comes from the files in data/;
// issued tokens, pending call ids and conferences are kept in memory.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

string dataDir = Environment.GetEnvironmentVariable("DALNOTIX_DATA") ?? FindUp("data");
string certPath = Environment.GetEnvironmentVariable("DALNOTIX_CERT") ?? FindUp(Path.Combine("certs", "localhost.pfx"));
int httpsPort = int.Parse(Environment.GetEnvironmentVariable("DALNOTIX_HTTPS_PORT") ?? "443");
int httpPort = int.Parse(Environment.GetEnvironmentVariable("DALNOTIX_HTTP_PORT") ?? "80");

JsonObject Load(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, name))).AsObject();
var server = Load("server.json");
var license = Load("license.json");
var plugins = Load("plugins.json");
var templates = Load("templates.json");
var manifest = Load("manifest.json");
var conferenceEdit = Load("conference-edit.json");
var users = Load("users.json")["users"].AsArray().Select(u => u.AsObject()).ToList();
int accessLifetime = int.Parse(Environment.GetEnvironmentVariable("DALNOTIX_TOKEN_LIFETIME") ?? server["access_token_lifetime"].ToString());
int refreshLifetime = (int)server["refresh_token_lifetime"];

var accessTokens = new Dictionary<string, Grant>();
var refreshTokens = new Dictionary<string, Grant>();
var pendingCalls = new Dictionary<string, Grant>();
var conferences = new Dictionary<string, JsonObject>();

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(k =>
{
    k.Listen(IPAddress.Loopback, httpPort);
    k.Listen(IPAddress.Loopback, httpsPort, l => l.UseHttps(X509CertificateLoader.LoadPkcs12FromFile(certPath, Environment.GetEnvironmentVariable("DALNOTIX_CERT_PASSWORD") ?? "")));
});
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
});
var app = builder.Build();

// Tokens
app.MapPost("/oauth2/v1/token", Token);
app.MapPost("/api/v4/oauth2/token", Token);
app.MapGet("/oauth2/v1/logout", (HttpRequest q) =>
{
    lock (accessTokens)
        if (accessTokens.Remove(BearerToken(q), out var g) && g.Secret != null)
            refreshTokens.Remove(g.Secret);
    return Results.Json(new { result = true });
});

// Server, licence and configuration
app.MapGet("/api/v4/server", () => Results.Json(new { product = server["product"], contacts = server["contacts"] }));
app.MapGet("/api/v{version}/server", () => Results.Json(new
{
    id = server["product"]["id"],
    name = server["product"]["name"],
    version = server["product"]["version"],
    conference = new { default_duration = server["conference"]["default_duration"], recording = RecordingCode() },
    contacts = server["contacts"]
}));
app.MapGet("/api/v4/license", () => Results.Json(new { license = new { extensions = license["extensions"], restrictions = license["restrictions"] } }));
app.MapGet("/api/v4/calculate/conferences", (HttpRequest q) => Authorized(q, u => Results.Json(Calculate())));
app.MapGet("/api/v{version}/server/license", (HttpRequest q) => Authorized(q, u =>
{
    var c = Calculate();
    return Results.Json(new { license = new
    {
        max_symmetric_participants = c.symmetric.max_participants,
        max_guests = (int)license["restrictions"]["max_guests"],
        enabled_webinar = (int)license["extensions"]["ENABLE_WEBINARS"] == 1,
        conferences = new
        {
            c.symmetric,
            c.asymmetric,
            rolebased = c.role_based == null ? null : new { schema = c.role_based.Select(r => r.participants) }
        }
    } });
}));
app.MapGet("/api/v4/configs/page/conference-edit", (HttpRequest q) => Authorized(q, u => Results.Json(conferenceEdit)));
app.MapGet("/api/v4/configurations/mail-plugins", (string plugin_id) =>
    plugins[plugin_id ?? ""] is JsonObject s ? Results.Json(new { config = s }) : Error(404, "pluginNotFound", $"No settings for plugin '{plugin_id}'", "plugin_id", "query"));
app.MapGet("/public/plugins/{name}/config.json", (string name) =>
    plugins["plugin_" + name.Replace('-', '_')] is JsonObject s ? Results.Json(s) : Error(404, "pluginNotFound", $"No settings for plugin '{name}'"));
app.MapGet("/api/v4/templates/messages/{type}/{id}", (HttpRequest q, string type, string id) => Authorized(q, u =>
    templates[type]?[id] is JsonObject t ? Results.Json(new { type, id, subject = t["subject"], body = t["body"] })
                                         : Error(404, "templateNotFound", $"No template '{type}/{id}'")));
app.MapGet("/api/v4/auth/manifest", () => Results.Json(manifest));

// Users
app.MapGet("/api/v{version}/me", (HttpRequest q) => Authorized(q, u => Results.Json(new { user = Public(u, true) })));
app.MapGet("/api/v{version}/users", (HttpRequest q) => Authorized(q, u => Results.Json(new { users = users.Select(x => Public(x, false)) })));
app.MapGet("/api/v{version}/users/{id}", (HttpRequest q, string id) => Authorized(q, u =>
    FindUser(id) is { } x ? Results.Json(new { user = Public(x, false) }) : Error(404, "userNotFound", $"User '{id}' not found")));
app.MapGet("/api/v{version}/users/{id}/addressbook", (HttpRequest q, string id) => Authorized(q, u =>
    FindUser(id) is { } x
        ? Results.Json(new { contacts = (x["addressbook"]?.AsArray() ?? []).Select(c => FindUser(c.ToString())).Where(c => c != null).Select(c => Public(c, false)) })
        : Error(404, "userNotFound", $"User '{id}' not found")));

// Conferences
app.MapGet("/api/v{version}/conferences", (HttpRequest q) => Authorized(q, u =>
{
    lock (conferences)
        return Results.Json(new { conferences = conferences.Values.Where(c => (string)c["owner"] == (string)u["uid"]).Select(c => c.DeepClone()).ToList() });
}));
app.MapPost("/api/v{version}/conferences", async (HttpRequest q) =>
{
    var body = await ReadBody(q);
    return Authorized(q, u =>
    {
        if (body == null) return Error(400, "badRequest", "Bad request", "body", "body");
        if (PastStart(body, null) is { } e) return e;
        lock (conferences)
        {
            string id;
            do id = RandomNumberGenerator.GetInt32(1_000_000_000, int.MaxValue).ToString(); while (conferences.ContainsKey(id));
            body["id"] = id;
            body["owner"] = (string)u["uid"];
            body["url"] = $"{q.Scheme}://{q.Host}/c/{id}";
            conferences[id] = body;
            return Results.Json(new { conference = body.DeepClone() });
        }
    });
});
app.MapGet("/api/v{version}/conferences/{id}", (HttpRequest q, string id) => Authorized(q, u =>
{
    lock (conferences)
        return conferences.TryGetValue(id, out var c) ? Results.Json(new { conference = c.DeepClone() }) : NotFound(id);
}));
app.MapPut("/api/v{version}/conferences/{id}", async (HttpRequest q, string id) =>
{
    var body = await ReadBody(q);
    return Authorized(q, u =>
    {
        if (body == null) return Error(400, "badRequest", "Bad request", "body", "body");
        lock (conferences)
        {
            if (!conferences.TryGetValue(id, out var c)) return NotFound(id);
            if (PastStart(body, c) is { } e) return e;
            foreach (var (key, value) in body.ToList())
                if (key is not ("id" or "owner" or "url"))
                    c[key] = value?.DeepClone();
            return Results.Json(new { conference = c.DeepClone() });
        }
    });
});
app.MapDelete("/api/v{version}/conferences/{id}", (HttpRequest q, string id) => Authorized(q, u =>
{
    lock (conferences)
    {
        if (!conferences.TryGetValue(id, out var c)) return NotFound(id);
        conferences.Remove(id);
        return Results.Json(new { id, deleted = true });
    }
}));

app.MapFallback(() => Error(404, "notFound", "Not found"));
app.Run();

// Token endpoint: the grants of src/Login.cs. Failures answer {"reason": ...} as the client reads them.
async Task<IResult> Token(HttpRequest q)
{
    var b = await ReadBody(q);
    string S(string key) => b?[key]?.ToString();
    var now = DateTime.UtcNow;
    switch (S("grant_type"))
    {
        case "password":
        case "trusted_password":
            var u = FindUser(S("username"));
            if (u == null || (string)u["password"] != S("password")) return Reason(401, "invalidCredentials");
            if ((int?)u["is_active"] == 0) return Reason(403, "userIsInactive");
            if (u["redirect"]?.GetValue<bool>() == true)
            {
                // Two-step sign-in: a pending call id and key, swapped for tokens by the client_secretkey grant.
                string callId = NewSecret(), k = NewSecret();
                lock (accessTokens) pendingCalls[callId] = new Grant((string)u["id"], now.AddMinutes(2), k);
                return Results.Json(new { call_id = callId, k, url = $"{q.Scheme}://{q.Host}", display_name = (string)u["display_name"] });
            }
            return Issue((string)u["id"]);
        case "refresh_token":
            lock (accessTokens)
                if (refreshTokens.Remove(S("refresh_token") ?? "", out var r) && r.Expires > now) return Issue(r.UserId);
            return Reason(400, "refreshTokenInvalid");
        case "client_secretkey":
            lock (accessTokens)
                if (pendingCalls.Remove(S("call_id") ?? "", out var call) && call.Expires > now && call.Secret == S("k")) return Issue(call.UserId);
            return Reason(400, "callIdInvalid");
        default:
            return Reason(400, "unsupportedGrantType");
    }
}

IResult Issue(string userId)
{
    string access = NewSecret(), refresh = NewSecret();
    lock (accessTokens)
    {
        accessTokens[access] = new Grant(userId, DateTime.UtcNow.AddSeconds(accessLifetime), refresh);
        refreshTokens[refresh] = new Grant(userId, DateTime.UtcNow.AddSeconds(refreshLifetime), null);
    }
    return Results.Json(new { access_token = access, expires_in = accessLifetime, token_type = "bearer", scope = "user", refresh_token = refresh });
}

string BearerToken(HttpRequest q)
{
    string h = q.Headers.Authorization.ToString();
    return h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h[7..].Trim() : q.Query["access_token"].ToString();
}

// Runs f for the user the request's token belongs to; an unknown or expired token gets accessTokenInvalid.
IResult Authorized(HttpRequest q, Func<JsonObject, IResult> f)
{
    Grant g;
    lock (accessTokens)
        if (accessTokens.TryGetValue(BearerToken(q), out g) && g.Expires <= DateTime.UtcNow)
        {
            accessTokens.Remove(BearerToken(q));
            g = null;
        }
    var user = g == null ? null : FindUser(g.UserId);
    return user == null ? Error(403, "accessTokenInvalid", "Access token is invalid", "access_token", "query") : f(user);
}

JsonObject FindUser(string key) => key == null ? null : users.FirstOrDefault(u =>
    new[] { "id", "uid", "login_name", "email" }.Any(f => string.Equals((string)u[f], key, StringComparison.OrdinalIgnoreCase)));

// A user as the API shows it: never the password or the server's own fields; the rights only to the user.
JsonObject Public(JsonObject u, bool self)
{
    var view = u.DeepClone().AsObject();
    foreach (var key in new[] { "password", "addressbook", "redirect" }.Concat(self ? [] : new[] { "sai_rights" }))
        view.Remove(key);
    return view;
}

// A scheduled start (schedule.type >= 0) must not lie in the past; on update only a changed start is checked.
IResult PastStart(JsonObject body, JsonObject old)
{
    if (body["schedule"] is not JsonObject s || !(s["type"] is JsonValue t && t.TryGetValue(out int type) && type >= 0) || s["start_time"] is not JsonValue start)
        return null;
    if (old != null && JsonNode.DeepEquals(start, old["schedule"]?["start_time"]))
        return null;
    return start.TryGetValue(out long seconds) && seconds >= DateTimeOffset.UtcNow.ToUnixTimeSeconds()
        ? null : Error(400, "fieldHasInvalidValue", "The start time of the conference is in the past", "schedule.start_time", "body");
}

// Conference limits worked out from the licence: participants of a role-based layout shrink as podiums take the stream budget.
Calculated Calculate()
{
    var ext = license["extensions"]; var lim = license["conferences"];
    int online = (int)license["restrictions"]["max_online_users"];
    int maxParticipants = Math.Min((int)lim["max_participants"], online), maxPodiums = (int)lim["max_podiums"], budget = (int)lim["stream_budget"];
    int symmetric = Math.Min((int)license["restrictions"]["max_symmetric_participants"], online);
    return new Calculated(
        new Limits(symmetric, symmetric),
        (int)ext["ASYMMETRICCONF_ALLOWED"] == 1 ? new Limits(maxParticipants, maxPodiums) : null,
        (int)ext["ROLECONF_ALLOWED"] == 1
            ? Enumerable.Range(1, maxPodiums).Select(p => new Schema(p, Math.Max(p, Math.Min(maxParticipants, budget / p)))).ToArray()
            : null);
}

int? RecordingCode() => (string)conferenceEdit["conference"]?["recording_mode"] switch
{
    "disabled" => 0, "enabled" => 1, "by_request" => 3, _ => null
};

async Task<JsonObject> ReadBody(HttpRequest q)
{
    try { return JsonNode.Parse(await new StreamReader(q.Body).ReadToEndAsync()) as JsonObject; }
    catch (JsonException) { return null; }
}

IResult NotFound(string id) => Error(404, "conferenceNotFound", $"Conference '{id}' not found", "id", "path");

IResult Error(int code, string reason, string message, string location = null, string locationType = null) =>
    Results.Json(new { error = new { code, message, errors = new[] { new { reason, message, locationType, location } } } }, statusCode: code);

IResult Reason(int code, string reason) => Results.Json(new { reason }, statusCode: code);

string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();

// The data folder and certificate are found next to the build output or in a folder above it (the project folder).
static string FindUp(string relative)
{
    for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
        if (Path.Exists(Path.Combine(d.FullName, relative)))
            return Path.Combine(d.FullName, relative);
    return relative;
}

// Secret: the refresh token tied to an access token, or the key k of a pending call id.
record Grant(string UserId, DateTime Expires, string Secret);
record Limits(int max_participants, int max_podiums);
record Schema(int podiums, int participants);
record Calculated(Limits symmetric, Limits asymmetric, Schema[] role_based);
