// Stand-in for the course platform's server: serves the API the app calls from a JSON data file,
// with real checks (client certificate, Bearer token, D and V headers), over in-process Kestrel on
// 127.0.0.1, plus a plain-HTTP listener standing in for the storage service's presigned uploads.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.Extensions.Logging;

namespace ApiServer;

public record RecordedRequest(string Method, string Path, Dictionary<string, string> Headers, bool HasClientCertificate);

public sealed class StandInServer : IAsyncDisposable
{
    static readonly Dictionary<string, string> Messages = new()
    {
        ["D0001"] = "This device is not allowed.",
        ["D0002"] = "Please register this device.",
        ["D0003"] = "You have reached the device limit.",
        ["D0004"] = "Your account is registered on another device.",
        ["D0005"] = "This device has been blocked.",
        ["D0006"] = "Please complete your personal info.",
        ["S0004"] = "A device switch was detected.",
        ["V0002"] = "Please update the app.",
        ["V0003"] = "Please update the app.",
    };

    readonly X509Certificate2 clientCert;
    WebApplication api = null!, upload = null!;

    public string BaseUrl { get; private set; } = "";
    public string UploadBaseUrl { get; private set; } = "";
    public byte[] ClientCertPfxBase64Ascii { get; }
    public byte[] ClientCertPasswordBase64Ascii { get; }
    public byte[] PublicKeyPin { get; }
    public X509Certificate2 ServerCertificate { get; }
    public JsonObject Data { get; }
    public ConcurrentQueue<RecordedRequest> Requests { get; } = new();
    public ConcurrentQueue<JsonObject> Logs { get; } = new();
    public ConcurrentQueue<JsonObject> AccessRequests { get; } = new();
    public ConcurrentQueue<(string CourseId, string FileName, byte[] Content)> MainsCopies { get; } = new();
    public ConcurrentDictionary<string, byte[]> Uploads { get; } = new();

    StandInServer(JsonObject data)
    {
        Data = data;
        ServerCertificate = X509CertificateLoader.LoadPkcs12(MakeCert("127.0.0.1", server: true).Export(X509ContentType.Pfx), null);
        PublicKeyPin = SHA256.HashData(ServerCertificate.GetRSAPublicKey()!.ExportSubjectPublicKeyInfo());
        var password = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        var pfx = MakeCert("LantaVia stand-in client", server: false).Export(X509ContentType.Pfx, password);
        clientCert = X509CertificateLoader.LoadPkcs12(pfx, password);
        ClientCertPfxBase64Ascii = Encoding.ASCII.GetBytes(Convert.ToBase64String(pfx));
        ClientCertPasswordBase64Ascii = Encoding.ASCII.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(password)));
    }

    public static async Task<StandInServer> StartAsync(string dataPath)
    {
        var s = new StandInServer(JsonNode.Parse(await File.ReadAllTextAsync(dataPath))!.AsObject());
        await s.StartListenersAsync();
        return s;
    }

    public void RegisterDevice(string deviceId)
    {
        lock (Data) ((Data["registered_devices"] ??= new JsonArray()).AsArray()).Add(deviceId);
    }

    public async ValueTask DisposeAsync()
    {
        await api.DisposeAsync();
        await upload.DisposeAsync();
    }

    static X509Certificate2 MakeCert(string cn, bool server)
    {
        using var rsa = RSA.Create(2048);
        var req = new CertificateRequest($"CN={cn}", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
            [new Oid(server ? "1.3.6.1.5.5.7.3.1" : "1.3.6.1.5.5.7.3.2")], false));
        if (server)
        {
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback);
            req.CertificateExtensions.Add(san.Build());
        }
        return req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    }

    static WebApplication Build(Action<ListenOptions> listen)
    {
        var b = WebApplication.CreateSlimBuilder();
        b.Logging.ClearProviders();
        b.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0, listen));
        return b.Build();
    }

    async Task StartListenersAsync()
    {
        api = Build(l => l.UseHttps(new HttpsConnectionAdapterOptions
        {
            ServerCertificate = ServerCertificate,
            ClientCertificateMode = ClientCertificateMode.AllowCertificate,
            ClientCertificateValidation = (_, _, _) => true,
        }));
        api.Use(CheckAsync);
        MapApi(api);
        await api.StartAsync();
        BaseUrl = api.Urls.First() + "/";

        upload = Build(_ => { });
        // Any PUT under /upload/ is kept under the rest of its path, with no signature or expiry
        // check. A real presigned upload is refused when its signature is wrong or has expired.
        upload.Run(async ctx =>
        {
            var path = ctx.Request.Path.Value ?? "";
            if (ctx.Request.Method != "PUT" || !path.StartsWith("/upload/")) { ctx.Response.StatusCode = 404; return; }
            var ms = new MemoryStream();
            await ctx.Request.Body.CopyToAsync(ms);
            Uploads[path["/upload/".Length..]] = ms.ToArray();
        });
        await upload.StartAsync();
        UploadBaseUrl = upload.Urls.First() + "/";
    }

    async Task CheckAsync(HttpContext ctx, Func<Task> next)
    {
        var r = ctx.Request;
        var path = r.Path.Value ?? "";
        if (!path.StartsWith("/api/")) { await next(); return; }
        var cert = ctx.Connection.ClientCertificate;
        Requests.Enqueue(new(r.Method, path,
            r.Headers.ToDictionary(h => h.Key, h => h.Value.ToString(), StringComparer.OrdinalIgnoreCase), cert != null));
        var (status, code) = Check(r, cert);
        if (status == 200) { await next(); return; }
        ctx.Response.StatusCode = status;
        if (code != null)
            await ctx.Response.WriteAsJsonAsync(new JsonObject
            {
                ["code"] = code,
                ["data"] = new JsonObject { ["message"] = Messages.GetValueOrDefault(code, "Request refused.") },
            });
    }

    (int, string?) Check(HttpRequest r, X509Certificate2? cert)
    {
        if (cert?.Thumbprint != clientCert.Thumbprint) return (403, null);
        var path = r.Path.Value!;
        lock (Data)
        {
            if (!path.Contains("otp-login/") && !path.Contains("otp-verify/")
                && r.Headers.Authorization.ToString() != $"Bearer {Data["token"]}") return (401, null);
            var device = r.Headers["D"].ToString();
            if (Data["device_codes"]?[device] is JsonNode c) return (412, c.ToString());
            if (Data["registered_devices"]?.AsArray().Any(d => d?.ToString() == device) != true) return (412, "D0002");
            if (int.TryParse(r.Headers["V"].ToString(), out var v) && v < (int)Data["min_version"]!) return (412, "V0002");
        }
        return (200, null);
    }

    // Builds the answer under the data's lock; null gives 404.
    IResult Answer(Func<JsonNode?> make)
    {
        lock (Data)
            return make() is JsonNode n ? Results.Text(n.ToJsonString(), "application/json") : Results.NotFound();
    }

    JsonObject? Course(string id) =>
        Data["courses"]?.AsArray().FirstOrDefault(c => c?["id"]?.ToString() == id)?.AsObject();

    static JsonObject Ok() => new();

    void MapApi(WebApplication app)
    {
        app.MapGet("/mirror-test/", () => "ok");
        app.MapGet("/api/v1/user/personal-info/", () => Answer(() =>
        {
            var info = Data["user"]!["personal_info"]!.DeepClone();
            if (info["burl_config"]?["alternate_burl_list"] is JsonArray list)
                info["burl_config"]!["alternate_burl_list"] =
                    JsonNode.Parse(list.ToJsonString().Replace("{server}", new Uri(BaseUrl).Authority));
            return new JsonObject { ["personal_info"] = info };
        }));
        app.MapGet("/api/v1/home/announcements/", () => Answer(() =>
            new JsonObject { ["announcements"] = Data["announcements"]?.DeepClone() }));
        app.MapGet("/api/v1/logs/upload-url/", () =>
            new JsonObject { ["url"] = $"{UploadBaseUrl}upload/{Guid.NewGuid()}.zip" });
        app.MapPost("/api/v1/logs/", async (HttpRequest r) =>
        {
            Logs.Enqueue((await r.ReadFromJsonAsync<JsonObject>())!);
            return Ok();
        });
        app.MapGet("/api/v1/courses/", () => Answer(() => new JsonObject
        {
            ["course_list"] = new JsonArray(Data["courses"]!.AsArray().Select(c =>
            {
                var o = c!.DeepClone().AsObject();
                o.Remove("items");
                o.Remove("mcq_tests");
                return (JsonNode)o;
            }).ToArray()),
        }));
        app.MapGet("/api/v1/live-classes/", () => Answer(() => Data["live_classes"] ?? new JsonArray()));
        app.MapGet("/api/v1/courses/{courseId}/items/", (string courseId) => Answer(() =>
        {
            if (Course(courseId)?["items"]?.DeepClone() is not JsonArray items) return null;
            foreach (var i in items) i!["course_id"] = courseId;
            return items;
        }));
        app.MapGet("/api/v1/courses/{courseId}/mcq-tests/", (string courseId) => Answer(() =>
            Course(courseId) is { } c ? new JsonObject { ["mcq_test_list"] = c["mcq_tests"]?.DeepClone() ?? new JsonArray() } : null));
        app.MapGet("/api/v1/course-items/{itemId}/expiry/", (string itemId) => Answer(() =>
        {
            var course = Data["courses"]?.AsArray().FirstOrDefault(c =>
                c?["items"]?.AsArray().Any(i => i?["id"]?.ToString() == itemId) == true);
            return course == null ? null : new JsonObject
            {
                ["expired"] = DateTimeOffset.Parse(course["expiry_date_time"]!.ToString()) < DateTimeOffset.UtcNow,
            };
        }));
        app.MapPost("/api/v1/course-items/{itemId}/video-access/", async (string itemId, HttpRequest r) =>
        {
            var body = await r.ReadFromJsonAsync<JsonObject>() ?? new JsonObject();
            body["item_id"] = itemId;
            AccessRequests.Enqueue(body);
            return Ok();
        });
        app.MapPost("/api/v1/courses/{courseId}/mains-practice/", async (string courseId, HttpRequest r) =>
        {
            var file = (await r.ReadFormAsync()).Files["copy"];
            if (file == null) return Results.BadRequest();
            var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            MainsCopies.Enqueue((courseId, file.FileName, ms.ToArray()));
            return Results.Json(Ok());
        });
    }
}
