/*
 * Downloads the launcher's configuration and the live server status as JSON from one base address
 * and maps each onto model objects, then streams file downloads to disk. A missing field or a JSON
 * null never stops a parse: the Str, Bool, Num and NullableNum helpers turn it into "", false, 0
 * or null. Two HttpClient instances split the traffic. Short API calls share a 10-second timeout,
 * while downloads have no timeout and end only by finishing, failing or being cancelled through
 * their token. An empty response body makes GetJsonAsync return null, and the callers then return
 * a default-constructed model.
 */
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using GarvoLor.Models;

namespace GarvoLor.Services;

/// <summary>
/// 对接启动器服务端接口。
/// </summary>
public class ApiClient
{
    /// <summary>
    /// Used for the small JSON API calls. A request that runs past 10 seconds is cancelled by
    /// HttpClient and surfaces as a TaskCanceledException from the caller's await.
    /// </summary>
    private readonly HttpClient _http;
    /// <summary>
    /// Used only for downloads. An infinite timeout keeps large files from being cut off, so only
    /// the CancellationToken passed to DownloadFileAsync can stop one early.
    /// </summary>
    private readonly HttpClient _downloadHttp;
    public string BaseUrl { get; }

    public ApiClient(string baseUrl)
    {
        // Trailing slashes are trimmed because every path passed to GetJsonAsync starts with "/".
        // A base ending in "/" plus "/api/config" still gives a single slash.
        BaseUrl = baseUrl.TrimEnd('/');
        _http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        _downloadHttp = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
    }

    private async Task<JsonNode?> GetJsonAsync(string path)
    {
        var url = BaseUrl + path;
        using var response = await _http.GetAsync(url);
        // Any non-success status throws HttpRequestException here, so callers never see an error
        // body. A body that is not valid JSON throws from Parse instead.
        response.EnsureSuccessStatusCode();
        var json = await response.Content.ReadAsStringAsync();
        if (string.IsNullOrWhiteSpace(json)) return null;
        return JsonNode.Parse(json);
    }

    public async Task<LauncherConfig> GetConfigAsync()
    {
        var json = await GetJsonAsync("/api/config");
        var cfg = new LauncherConfig();
        // With an empty body, the announcement, update and modpack fields keep whatever the
        // model's constructor gives them.
        if (json is null) return cfg;

        cfg.ServerName = Str(json["serverName"]);
        cfg.ServerAddress = Str(json["serverAddress"]);
        cfg.Address = Str(json["address"]);
        cfg.MinLauncherVersion = Str(json["minLauncherVersion"]);
        cfg.News = Str(json["news"]);
        cfg.DownloadUrls = new Dictionary<string, string>();

        // The announcement object and the update object below are only created when their keys are
        // present, so an absent key leaves the model default in place rather than an empty object.
        var ann = json["announcement"];
        if (ann is not null)
            cfg.Announcement = new AnnouncementInfo
            {
                Enabled = Bool(ann["enabled"]),
                Title = Str(ann["title"]),
                Level = Str(ann["level"], "info"),
                Body = Str(ann["body"]),
                LinkText = Str(ann["linkText"]),
                LinkUrl = Str(ann["linkUrl"]),
                UpdatedAt = Str(ann["updatedAt"]),
            };

        cfg.Modpacks = ParseModpacks(json["modpacks"]);

        var upd = json["update"];
        if (upd is not null)
            cfg.Update = new UpdateInfo
            {
                LatestVersion = Str(upd["latestVersion"]),
                ForceUpdate = Bool(upd["forceUpdate"]),
                DownloadUrl = Str(upd["downloadUrl"]),
                ReleaseNotes = Str(upd["releaseNotes"]),
                PublishedAt = Str(upd["publishedAt"]),
            };

        // Only a JSON object is accepted here. Each value goes through Str, so a string value is
        // stored without quotes and a nested value is stored as its JSON text.
        if (json["downloadUrls"] is JsonObject dl)
            foreach (var (k, v) in dl)
                cfg.DownloadUrls[k] = Str(v);

        return cfg;
    }

    public async Task<ServerStatus> GetStatusAsync()
    {
        // The stopwatch times the whole request, body read and parse. That time is used as latency
        // only when the server gives no latencyMs of its own.
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var json = await GetJsonAsync("/api/status");
        sw.Stop();

        var s = new ServerStatus();
        if (json is null) return s;

        s.Online = Bool(json["online"]);
        s.Host = Str(json["host"]);
        // Num yields a double, and the cast truncates it, so 25565.0 becomes 25565 and a missing
        // port becomes 0.
        s.Port = (int)Num(json["port"]);
        s.Version = Str(json["version"]);
        s.Source = Str(json["source"]);
        // NullableNum tells a missing value apart from zero. A server-reported latency of 0 is
        // therefore kept and not replaced by the measured time.
        s.LatencyMs = NullableNum(json["latencyMs"]) ?? sw.ElapsedMilliseconds;
        s.Announcement = Str(json["announcement"]);

        if (json["players"] is JsonNode pl)
        {
            s.PlayersOnline = (int)Num(pl["online"]);
            s.PlayersMax = (int)Num(pl["max"]);
        }

        if (json["tps"] is JsonNode tps)
            s.TpsOneMinute = NullableNum(tps["oneMinute"]);

        if (json["playtime"] is JsonNode pt)
            s.PlaytimeTotalSeconds = (long)Num(pt["totalSeconds"]);

        // Unlike the config announcement, this one is marked Enabled whenever the object is
        // present, whatever it contains.
        if (json["announcementInfo"] is JsonNode ai)
            s.AnnouncementInfo = new AnnouncementInfo
            {
                Enabled = true,
                Title = Str(ai["title"]),
                Level = Str(ai["level"], "info"),
                Body = Str(ai["body"]),
                LinkText = Str(ai["linkText"]),
                LinkUrl = Str(ai["linkUrl"]),
                UpdatedAt = Str(ai["updatedAt"]),
            };

        return s;
    }

    /// <summary>流式下载文件到本地，带进度回调（bytesReceived, totalBytes）。</summary>
    public async Task DownloadFileAsync(string url, string destPath,
        IProgress<(long received, long total)>? progress,
        CancellationToken ct)
    {
        // ResponseHeadersRead returns as soon as the headers arrive, so the body is read as a
        // stream instead of being buffered whole in memory.
        using var response = await _downloadHttp.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
        response.EnsureSuccessStatusCode();

        // When the server sends no Content-Length, progress reports carry -1 as the total, and
        // consumers must handle that to show a percentage.
        long total = response.Content.Headers.ContentLength ?? -1L;
        await using var source = await response.Content.ReadAsStreamAsync(ct);

        var dir = Path.GetDirectoryName(destPath)!;
        Directory.CreateDirectory(dir);

        // FileMode.Create truncates any existing file at destPath. FileShare.None keeps other
        // openers out until the write finishes.
        await using var target = new FileStream(destPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);
        byte[] buffer = new byte[81920];
        long downloaded = 0;
        int read;
        // Progress is reported once per chunk read, with the running byte count. A chunk holds up
        // to 81920 bytes but can be smaller.
        while ((read = await source.ReadAsync(buffer, ct)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read), ct);
            downloaded += read;
            progress?.Report((downloaded, total));
        }
    }

    /// <summary>
    /// A missing "modpacks" node gives an empty manifest. A "list" that is not a JSON array is
    /// ignored, and the list is left empty.
    /// </summary>
    private static ModpackManifest ParseModpacks(JsonNode? node)
    {
        var manifest = new ModpackManifest();
        if (node == null) return manifest;

        manifest.Default = Str(node["default"]);

        if (node["list"] is JsonArray list)
        {
            foreach (var item in list)
            {
                manifest.List.Add(ParseModpack(item!));
            }
        }

        return manifest;
    }

    private static ModpackInfo ParseModpack(JsonNode node)
    {
        return new ModpackInfo
        {
            Id = Str(node["id"]),
            Name = Str(node["name"]),
            McVersion = Str(node["mcVersion"]),
            Loader = Str(node["loader"], "vanilla"),
            LoaderVersion = Str(node["loaderVersion"]),
            Version = Str(node["version"]),
            Sha1 = Str(node["sha1"]),
            SizeBytes = (long)Num(node["sizeBytes"]),
            DownloadUrl = Str(node["downloadUrl"]),
            ReleaseNotes = Str(node["releaseNotes"]),
            Recommended = Bool(node["recommended"]),
            UpdatedAt = Str(node["updatedAt"]),
        };
    }

    /// <summary>
    /// ToString on a JSON string value returns the text without quotes. Numbers and booleans come
    /// back as their JSON text.
    /// </summary>
    private static string Str(JsonNode? node, string fallback = "") =>
        node is null || node.GetValueKind() == System.Text.Json.JsonValueKind.Null ? fallback : node.ToString();

    /// <summary>
    /// The explicit cast accepts only a JSON boolean. A value such as the string "true" or the
    /// number 1 makes it throw instead of returning false.
    /// </summary>
    private static bool Bool(JsonNode? node) =>
        node is not null && node.GetValueKind() != System.Text.Json.JsonValueKind.Null && (bool)node;

    /// <summary>
    /// Any JSON number converts. A numeric string such as "42" is not parsed, and the cast throws.
    /// </summary>
    private static double Num(JsonNode? node) =>
        node is null || node.GetValueKind() == System.Text.Json.JsonValueKind.Null ? 0d : (double)node;

    private static double? NullableNum(JsonNode? node) =>
        node is null || node.GetValueKind() == System.Text.Json.JsonValueKind.Null ? null : Num(node);
}
