// Stand-in for the BioStar 2 server, which commands access-control devices and can't be had here.
// HTTPS and WSS on localhost:PORT with a certificate for localhost from its own CA (CERTDIR/ca.pem,
// made on first start). Users and devices live in memory; the admin login and the devices come
// from the arguments; other logins, and calls without a live bs-session-id, are refused. Each user
// change is sent as an event to the WebSockets whose session started events.
// Usage: dotnet BioStar.dll PORT LOGIN PASSWORD CERTDIR DEVICE_ID:NAME ...
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

int port = int.Parse(args[0]);
string adminLogin = args[1], adminPassword = args[2];
var devices = args.Skip(4).Select(d => d.Split(':', 2)).ToDictionary(d => d[0], d => d[1]);
var users = new ConcurrentDictionary<string, JsonObject>();
var sessions = new ConcurrentDictionary<string, bool>();
var listeners = new ConcurrentDictionary<WebSocket, string>();

var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var certificate = Certificate(args[3]);
builder.WebHost.ConfigureKestrel(k => k.ListenLocalhost(port, o => o.UseHttps(certificate)));
var app = builder.Build();
app.UseWebSockets();

app.Use(async (context, next) =>
{
    var path = context.Request.Path.Value;
    if (path.StartsWith("/api/") && path != "/api/login" && !sessions.ContainsKey(context.Request.Headers["bs-session-id"].ToString()))
    {
        context.Response.StatusCode = 401;
        await context.Response.WriteAsync("{\"Response\":{\"code\":\"401\",\"message\":\"Login required\"}}");
        return;
    }
    await next();
});

app.MapGet("/", () => "BioStar 2 stand-in");

app.MapPost("/api/login", async (HttpContext context) =>
{
    var user = (await Body(context))?["User"];
    if ((string)user?["login_id"] != adminLogin || (string)user?["password"] != adminPassword)
    {
        return Results.Json(new { Response = new { code = "401", message = "Login failed" } }, statusCode: 401);
    }
    var session = Guid.NewGuid().ToString("N");
    sessions[session] = false;
    context.Response.Headers["bs-session-id"] = session;
    return Results.Json(new { User = new { login_id = adminLogin } });
});

app.MapGet("/api/users", () =>
{
    var rows = users.Values.OrderBy(u => long.TryParse((string)u["user_id"], out var id) ? id : long.MaxValue).Select(u => u.DeepClone()).ToArray();
    return Results.Text(new JsonObject { ["UserCollection"] = new JsonObject { ["total"] = rows.Length, ["rows"] = new JsonArray(rows) } }.ToJsonString(), "application/json");
});

app.MapPost("/api/users", async (HttpContext context) =>
{
    var user = (await Body(context))?["User"] as JsonObject;
    var id = (string)user?["user_id"];
    if (string.IsNullOrEmpty(id) || !users.TryAdd(id, (JsonObject)user.DeepClone()))
    {
        return Results.Json(new { Response = new { code = "400", message = "Invalid or duplicate user_id" } }, statusCode: 400);
    }
    Broadcast("USER_CREATED", id);
    return Results.Json(new { Response = new { code = "0", message = "Success" } });
});

app.MapPut("/api/users/{id}", async (string id, HttpContext context) =>
{
    var changes = (await Body(context))?["User"] as JsonObject;
    if (changes == null || !users.TryGetValue(id, out var user))
    {
        return Results.Json(new { Response = new { code = "404", message = "User not found" } }, statusCode: 404);
    }
    lock (user)
    {
        foreach (var (key, value) in changes)
        {
            user[key] = value?.DeepClone();
        }
    }
    Broadcast("USER_UPDATED", id);
    return Results.Json(new { Response = new { code = "0", message = "Success" } });
});

app.MapDelete("/api/users", (string id) =>
{
    if (id == null || !users.TryRemove(id, out _))
    {
        return Results.Json(new { Response = new { code = "404", message = "User not found" } }, statusCode: 404);
    }
    Broadcast("USER_DELETED", id);
    return Results.Json(new { Response = new { code = "0", message = "Success" } });
});

app.MapGet("/api/devices", () => Results.Json(new
{
    DeviceCollection = new { total = devices.Count, rows = devices.Select(d => new { id = d.Key, name = d.Value }) }
}));

// The device captures a face: a new image, and templates derived from it.
app.MapGet("/api/devices/{id}/credentials/face", (string id) =>
{
    if (!devices.ContainsKey(id))
    {
        return Results.Json(new { Response = new { code = "404", message = "Device not found" } }, statusCode: 404);
    }
    var image = RandomNumberGenerator.GetBytes(1024);
    var face = new
    {
        template_ex_normalized_image = Convert.ToBase64String(image),
        templates = new object[]
        {
            new { template_ex = Convert.ToBase64String(SHA256.HashData(image)) },
            new { template_ex_ir = Convert.ToBase64String(SHA512.HashData(image)) }
        },
        flag = "1"
    };
    return Results.Json(new { credentials = new { faces = new[] { face } } });
});

app.MapPost("/api/events/start", (HttpContext context) =>
{
    sessions[context.Request.Headers["bs-session-id"].ToString()] = true;
    return Results.Json(new { Response = new { code = "0", message = "Success" } });
});

app.Map("/wsapi", async (HttpContext context) =>
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        context.Response.StatusCode = 400;
        return;
    }
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    var buffer = new byte[1024];
    while (socket.State == WebSocketState.Open)
    {
        WebSocketReceiveResult result;
        try
        {
            result = await socket.ReceiveAsync(buffer, CancellationToken.None);
        }
        catch (WebSocketException)
        {
            break;
        }
        if (result.MessageType == WebSocketMessageType.Close)
        {
            break;
        }
        var text = Encoding.UTF8.GetString(buffer, 0, result.Count);
        if (text.StartsWith("bs-session-id=") && sessions.ContainsKey(text.Substring(14)))
        {
            listeners[socket] = text.Substring(14);
        }
    }
    listeners.TryRemove(socket, out _);
    if (socket.State == WebSocketState.CloseReceived)
    {
        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
    }
});

Console.WriteLine("BioStar 2 stand-in on https://localhost:" + port);
app.Run();

// Only user creations, updates and deletions produce events here. The real server also sends
// events for device activity such as authentications, with more fields per event.
void Broadcast(string type, string userId)
{
    var message = Encoding.UTF8.GetBytes(new JsonObject
    {
        ["Event"] = new JsonObject
        {
            ["datetime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.00Z"),
            ["event_type_id"] = new JsonObject { ["name"] = type },
            ["user_id"] = new JsonObject { ["user_id"] = userId }
        }
    }.ToJsonString());
    foreach (var (socket, session) in listeners)
    {
        if (sessions.TryGetValue(session, out var started) && started)
        {
            try
            {
                lock (socket)
                {
                    socket.SendAsync(message, WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                }
            }
            catch (Exception)
            {
                listeners.TryRemove(socket, out _);
            }
        }
    }
}

static async Task<JsonNode> Body(HttpContext context)
{
    try
    {
        return JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
    }
    catch (System.Text.Json.JsonException)
    {
        return null;
    }
}

// CERTDIR/ca.pem is the CA to trust (cert-sync --user); CERTDIR/server.pfx is the localhost certificate.
static X509Certificate2 Certificate(string dir)
{
    var pfx = Path.Combine(dir, "server.pfx");
    if (!File.Exists(pfx))
    {
        Directory.CreateDirectory(dir);
        using var caKey = RSA.Create(2048);
        var caRequest = new CertificateRequest("CN=BioStar stand-in CA " + Guid.NewGuid().ToString("N"), caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        caRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(caRequest.PublicKey, false));
        using var ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
        using var leaf = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5), RandomNumberGenerator.GetBytes(8));
        File.WriteAllBytes(pfx, leaf.CopyWithPrivateKey(key).Export(X509ContentType.Pfx));
        File.WriteAllText(Path.Combine(dir, "ca.pem"), ca.ExportCertificatePem());
    }
    return X509CertificateLoader.LoadPkcs12FromFile(pfx, null);
}
