// Local stand-in for the remote services the document builder calls: the DocumentBuilder API's
// templates endpoint, a sample data store, a link shortener (Bitly v3 shape), and Azure Files (REST).
// Settings come from configuration, e.g. --urls http://127.0.0.1:5080 --SamplesFolder dir
// --FilesFolder dir --TemplatesFile templates.json. Authorization headers are ignored.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var config = app.Configuration;
var samplesFolder = Path.GetFullPath(config["SamplesFolder"] ?? Path.Combine(app.Environment.ContentRootPath, "samples"));
var filesFolder = Path.GetFullPath(config["FilesFolder"] ?? Path.Combine(Path.GetTempPath(), "RemoteServicesFiles"));
Directory.CreateDirectory(filesFolder);
app.Logger.LogInformation("SamplesFolder {Samples}, FilesFolder {Files}", samplesFolder, filesFolder);

// ---- 1. DocumentBuilder API templates: raw JSON objects upserted by _id, kept in insertion order.
var templates = new List<(string Id, JsonObject Json)>();
string TemplateId(JsonObject o) => o["_id"] is JsonValue v && v.TryGetValue<string>(out var s) ? s.ToLowerInvariant() : o["_id"]?.ToJsonString() ?? "";
void Upsert(JsonObject o)
{
    lock (templates)
    {
        var id = TemplateId(o);
        var i = templates.FindIndex(t => t.Id == id);
        if (i >= 0) templates[i] = (id, o); else templates.Add((id, o));
    }
}
if (config["TemplatesFile"] is { Length: > 0 } templatesFile)
    foreach (var node in JsonNode.Parse(File.ReadAllText(templatesFile))!.AsArray())
        if (node is JsonObject o) Upsert((JsonObject)o.DeepClone());

app.MapGet("/templates", () =>
{
    lock (templates) return Results.Content(new JsonArray(templates.Select(t => (JsonNode)t.Json.DeepClone()).ToArray()).ToJsonString(), "application/json");
});
app.MapPut("/templates", async (HttpRequest req) =>
{
    if (JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()) is not JsonObject o) return Results.BadRequest("expected a JSON object");
    Upsert(o);
    return Results.NoContent();
});

// ---- 2. Sample data store: {SamplesFolder}/{name}.json.
app.MapGet("/samples/{name}", (string name) =>
{
    var path = Path.GetFullPath(Path.Combine(samplesFolder, name + ".json"));
    return path.StartsWith(samplesFolder + Path.DirectorySeparatorChar) && File.Exists(path)
        ? Results.File(path, "application/json") : Results.NotFound();
});

// ---- 3. Link shortener (Bitly v3 shape), in memory; short links live on this host under /s/{hash}.
var links = new ConcurrentDictionary<string, string>();
app.MapGet("/v3/shorten", (HttpRequest req, string? longUrl) =>
{
    if (string.IsNullOrEmpty(longUrl)) return Results.Json(new { status_code = 500, status_txt = "MISSING_ARG_LONGURL", data = new object[0] });
    var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(longUrl)))[..8].ToLowerInvariant();
    var isNew = links.TryAdd(hash, longUrl);
    var url = $"{req.Scheme}://{req.Host}/s/{hash}";
    return Results.Json(new { status_code = 200, status_txt = "OK", data = new { url, hash, global_hash = hash, long_url = longUrl, new_hash = isNew ? 1 : 0 } });
});
app.MapGet("/s/{hash}", (string hash) => links.TryGetValue(hash, out var u) ? Results.Redirect(u) : Results.NotFound());

// ---- 4. Azure Files REST: /{account}/{share}/{dir/.../file}, stored under {FilesFolder}/{share}/...
var fileLock = new object();
app.Map("/{account}/{**rest}", async (HttpContext ctx, string account, string? rest) =>
{
    var (req, res) = (ctx.Request, ctx.Response);
    var restype = req.Query["restype"].ToString();
    var comp = req.Query["comp"].ToString();
    res.Headers["x-ms-request-id"] = Guid.NewGuid().ToString();
    res.Headers["x-ms-version"] = req.Headers["x-ms-version"].FirstOrDefault() ?? "2025-11-05";
    res.Headers["Date"] = DateTimeOffset.UtcNow.ToString("R");

    async Task Fail(int status, string code, string message)
    {
        res.StatusCode = status;
        res.Headers["x-ms-error-code"] = code;
        if (HttpMethods.IsHead(req.Method)) return;
        res.ContentType = "application/xml";
        await res.WriteAsync($"<?xml version=\"1.0\" encoding=\"utf-8\"?><Error><Code>{code}</Code><Message>{message}</Message></Error>");
    }
    // The account segment plays no part in the path, so every account name reaches the same share
    // folders under FilesFolder, whereas Azure Files keeps each storage account separate.
    string? Local(string? rel)
    {
        var p = Path.GetFullPath(Path.Combine(filesFolder, (rel ?? "").TrimStart('/')));
        return p == filesFolder || p.StartsWith(filesFolder + Path.DirectorySeparatorChar) ? p : null;
    }
    void Props(FileSystemInfo fi, bool isFile)
    {
        var t = fi.LastWriteTimeUtc;
        res.Headers.ETag = $"\"0x{t.Ticks:X}\"";
        res.Headers.LastModified = t.ToString("R");
        // Always false here, while Azure Storage encrypts all data at rest and reports true.
        res.Headers["x-ms-request-server-encrypted"] = "false";
        res.Headers["x-ms-server-encrypted"] = "false";
        res.Headers["x-ms-file-attributes"] = isFile ? "Archive" : "Directory";
        res.Headers["x-ms-file-creation-time"] = fi.CreationTimeUtc.ToString("o");
        res.Headers["x-ms-file-last-write-time"] = t.ToString("o");
        res.Headers["x-ms-file-change-time"] = t.ToString("o");
        res.Headers["x-ms-file-permission-key"] = "0";
        // Every file and directory gets this same file ID and a parent ID of 0, whereas Azure
        // Files reports a distinct ID for each item.
        res.Headers["x-ms-file-id"] = "13835128424026341376";
        res.Headers["x-ms-file-parent-id"] = "0";
        if (isFile) res.Headers["x-ms-type"] = "File";
    }

    var segments = (rest ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
    if (segments.Length == 0 || Local(rest) is not { } path) { await Fail(400, "InvalidUri", "Bad resource path."); return; }
    var sharePath = Local(segments[0])!;
    var isShare = segments.Length == 1;
    if (!Directory.Exists(sharePath) && !(isShare && HttpMethods.IsPut(req.Method))) { await Fail(404, "ShareNotFound", "The specified share does not exist."); return; }
    var parentExists = Directory.Exists(Path.GetDirectoryName(path));

    if (restype is "share" or "directory")
    {
        var code = isShare ? "ShareAlreadyExists" : "ResourceAlreadyExists";
        switch (req.Method)
        {
            case "PUT" when comp == "":
                if (Directory.Exists(path)) { await Fail(409, code, "The specified resource already exists."); return; }
                if (File.Exists(path)) { await Fail(409, "ResourceTypeMismatch", "A file exists with that name."); return; }
                if (!parentExists) { await Fail(404, "ParentNotFound", "The specified parent path does not exist."); return; }
                Directory.CreateDirectory(path);
                Props(new DirectoryInfo(path), false);
                res.StatusCode = 201;
                return;
            case "GET" or "HEAD" when comp == "" && Directory.Exists(path):
                Props(new DirectoryInfo(path), false);
                return;
            case "DELETE" when Directory.Exists(path):
                if (!isShare && Directory.EnumerateFileSystemEntries(path).Any()) { await Fail(409, "DirectoryNotEmpty", "The specified directory is not empty."); return; }
                Directory.Delete(path, true);
                res.StatusCode = 202;
                return;
            case "GET" or "HEAD" or "DELETE" when comp == "":
                await Fail(404, "ResourceNotFound", "The specified resource does not exist.");
                return;
        }
        await Fail(400, "UnsupportedQueryParameter", $"Not supported by this stand-in: {req.Method} {req.QueryString}");
        return;
    }
    if (isShare) { await Fail(400, "InvalidUri", "A file path is required."); return; }

    switch (req.Method)
    {
        case "PUT" when comp == "range":
        {
            if (!File.Exists(path)) { await Fail(404, "ResourceNotFound", "The specified resource does not exist."); return; }
            var range = (req.Headers["x-ms-range"].FirstOrDefault() ?? req.Headers.Range.FirstOrDefault() ?? "").Replace("bytes=", "").Split('-');
            if (range.Length != 2 || !long.TryParse(range[0], out var from) || !long.TryParse(range[1], out var to) || to < from) { await Fail(400, "InvalidRange", "Bad x-ms-range."); return; }
            var ms = new MemoryStream();
            await req.Body.CopyToAsync(ms);
            lock (fileLock)
            {
                using var fs = new FileStream(path, FileMode.Open, FileAccess.Write);
                fs.Position = from;
                // An update body longer than the range is cut to the range, and a shorter one is
                // written as it is. Azure Files instead rejects a Content-Length that does not
                // match the range.
                if (req.Headers["x-ms-write"] == "clear") fs.Write(new byte[to - from + 1]);
                else fs.Write(ms.GetBuffer(), 0, (int)Math.Min(ms.Length, to - from + 1));
            }
            Props(new FileInfo(path), true);
            res.Headers["Content-MD5"] = Convert.ToBase64String(MD5.HashData(ms.ToArray()));
            res.StatusCode = 201;
            return;
        }
        case "PUT" when comp == "" && req.Headers.ContainsKey("x-ms-copy-source"):
        {
            var src = new Uri(req.Headers["x-ms-copy-source"]!);
            var srcSegments = Uri.UnescapeDataString(src.AbsolutePath).Split('/', StringSplitOptions.RemoveEmptyEntries);
            var srcPath = srcSegments.Length > 2 ? Local(string.Join('/', srcSegments.Skip(1))) : null;
            if (srcPath is null || !File.Exists(srcPath)) { await Fail(404, "CannotVerifyCopySource", "The specified copy source does not exist."); return; }
            if (!parentExists) { await Fail(404, "ParentNotFound", "The specified parent path does not exist."); return; }
            // The copy finishes inside the request and always reports success, while Azure Files
            // may answer with a pending copy status and complete later.
            lock (fileLock) File.Copy(srcPath, path, true);
            Props(new FileInfo(path), true);
            res.Headers["x-ms-copy-id"] = Guid.NewGuid().ToString();
            res.Headers["x-ms-copy-status"] = "success";
            res.StatusCode = 202;
            return;
        }
        case "PUT" when comp == "":
        {
            if (!long.TryParse(req.Headers["x-ms-content-length"], out var length) || length < 0) { await Fail(400, "MissingRequiredHeader", "x-ms-content-length is required."); return; }
            if (!parentExists) { await Fail(404, "ParentNotFound", "The specified parent path does not exist."); return; }
            if (Directory.Exists(path)) { await Fail(409, "ResourceTypeMismatch", "A directory exists with that name."); return; }
            lock (fileLock) { using var fs = new FileStream(path, FileMode.Create); fs.SetLength(length); }
            Props(new FileInfo(path), true);
            res.StatusCode = 201;
            return;
        }
        case "GET" or "HEAD" when comp == "":
        {
            if (!File.Exists(path)) { await Fail(404, "ResourceNotFound", "The specified resource does not exist."); return; }
            byte[] data;
            lock (fileLock) data = File.ReadAllBytes(path);
            Props(new FileInfo(path), true);
            res.ContentType = "application/octet-stream";
            res.Headers.AcceptRanges = "bytes";
            // This host has no leases, so every file reports an available, unlocked lease, whereas
            // Azure Files reports the lease a client actually holds.
            res.Headers["x-ms-lease-state"] = "available";
            res.Headers["x-ms-lease-status"] = "unlocked";
            long start = 0, end = data.Length - 1;
            var rangeHeader = req.Headers["x-ms-range"].FirstOrDefault() ?? req.Headers.Range.FirstOrDefault();
            if (HttpMethods.IsGet(req.Method) && rangeHeader is { Length: > 0 } && data.Length > 0)
            {
                var parts = rangeHeader.Replace("bytes=", "").Split('-');
                start = long.Parse(parts[0]);
                if (parts.Length > 1 && long.TryParse(parts[1], out var e)) end = Math.Min(e, data.Length - 1);
                if (start >= data.Length) { await Fail(416, "InvalidRange", "The range specified is invalid."); return; }
                res.StatusCode = 206;
                res.Headers.ContentRange = $"bytes {start}-{end}/{data.Length}";
            }
            res.ContentLength = data.Length == 0 ? 0 : end - start + 1;
            if (HttpMethods.IsGet(req.Method) && data.Length > 0) await res.Body.WriteAsync(data.AsMemory((int)start, (int)(end - start + 1)));
            return;
        }
        case "DELETE" when comp == "":
            if (!File.Exists(path)) { await Fail(404, "ResourceNotFound", "The specified resource does not exist."); return; }
            lock (fileLock) File.Delete(path);
            res.StatusCode = 202;
            return;
    }
    await Fail(400, "UnsupportedQueryParameter", $"Not supported by this stand-in: {req.Method} {req.QueryString}");
});

app.Run();
