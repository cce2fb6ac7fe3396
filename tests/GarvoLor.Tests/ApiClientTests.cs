/*
 * Tests ApiClient against a local TestServer that returns fixed bodies per path. They pin how
 * config and status JSON maps onto the models: camelCase names, nested status objects flattened
 * into fields, client-side defaults for missing values, and empty or blank bodies turned into
 * default objects. The download tests check that missing folders are created, that progress ends
 * at the full length, and that a 404 becomes HttpRequestException.
 */
using System.Text;
using GarvoLor.Services;

namespace GarvoLor.Tests;

public class ApiClientTests
{
    /// <summary>
    /// Single-route server whose body is encoded as UTF-8, so the Chinese test strings round-trip.
    /// </summary>
    private static TestServer Serve(string path, string body) =>
        new(new Dictionary<string, byte[]> { [path] = Encoding.UTF8.GetBytes(body) });

    [Fact]
    public async Task GetConfigAsync_ReadsAnnouncementModpacksUpdateAndDownloadUrls()
    {
        using var server = Serve("/api/config", """
            {
              "serverName": "测试服务器", "serverAddress": "play.example:25566",
              "announcement": { "enabled": true, "title": "维护", "level": "warning", "body": "今晚维护",
                                "linkText": "详情", "linkUrl": "https://example.com/n" },
              "modpacks": { "default": "main", "list": [
                { "id": "main", "name": "主包", "mcVersion": "1.21.1", "loader": "fabric", "version": "2.0",
                  "sha1": "ab", "sizeBytes": 1536, "downloadUrl": "http://x/main.zip", "recommended": true },
                { "id": "lite", "name": "轻量", "version": "1.0" } ] },
              "update": { "latestVersion": "1.2.0", "forceUpdate": true, "downloadUrl": "http://x/setup.exe" },
              "downloadUrls": { "windows": "http://x/win.zip", "none": null }
            }
            """);

        // This base URL ends with a slash while the other tests pass none, so both forms must
        // still reach /api/config.
        var cfg = await new ApiClient(server.BaseUrl + "/").GetConfigAsync();

        Assert.Equal("测试服务器", cfg.ServerName);
        Assert.Equal("play.example:25566", cfg.ServerAddress);
        Assert.True(cfg.Announcement.Enabled);
        Assert.Equal(("warning", "今晚维护", "https://example.com/n"),
            (cfg.Announcement.Level, cfg.Announcement.Body, cfg.Announcement.LinkUrl));
        Assert.Equal("main", cfg.Modpacks.Default);
        Assert.Equal(2, cfg.Modpacks.List.Count);
        var main = cfg.Modpacks.List[0];
        Assert.Equal(("fabric", "2.0", 1536L, true), (main.Loader, main.Version, main.SizeBytes, main.Recommended));
        // The second pack has no loader in the JSON, so "vanilla" is a default the client fills
        // in, and Recommended stays false.
        Assert.Equal("vanilla", cfg.Modpacks.List[1].Loader);
        Assert.False(cfg.Modpacks.List[1].Recommended);
        Assert.Equal("1.2.0", cfg.Update!.LatestVersion);
        Assert.True(cfg.Update.ForceUpdate);
        Assert.Equal("http://x/win.zip", cfg.DownloadUrls["windows"]);
        // A JSON null inside downloadUrls must become an empty string, not a null entry.
        Assert.Equal("", cfg.DownloadUrls["none"]);
    }

    [Fact]
    public async Task GetStatusAsync_ReadsPlayersPlaytimeAnnouncementAndMeasuresMissingLatency()
    {
        using var server = Serve("/api/status", """
            {
              "online": true, "host": "mc.example", "port": 25565, "version": "1.21.11",
              "latencyMs": null, "players": { "online": 7, "max": 50 }, "tps": { "oneMinute": 19.8 },
              "playtime": { "totalSeconds": 5400 },
              "announcementInfo": { "title": "活动", "body": "周末双倍" }
            }
            """);

        var status = await new ApiClient(server.BaseUrl).GetStatusAsync();

        Assert.True(status.Online);
        Assert.Equal((7, 50), (status.PlayersOnline, status.PlayersMax));
        Assert.Equal(5400, status.PlaytimeTotalSeconds);
        Assert.Equal(19.8, status.TpsOneMinute);
        // latencyMs is null in the body, so a non-negative value here means the client measured it
        // itself.
        Assert.NotNull(status.LatencyMs);
        Assert.True(status.LatencyMs >= 0);
        var ai = status.AnnouncementInfo!;
        // The announcement has no enabled or level field, yet it comes back enabled with level
        // "info", so both are defaults the client applies to a present announcement.
        Assert.True(ai.Enabled);
        Assert.Equal(("活动", "周末双倍", "info"), (ai.Title, ai.Body, ai.Level));
    }

    [Fact]
    public async Task EmptyBody_GivesDefaultObjects()
    {
        // An empty config body and a whitespace-only status body must not throw. Both give default
        // models, and the nullable Update and AnnouncementInfo stay null.
        using var server = new TestServer(new Dictionary<string, byte[]>
        {
            ["/api/config"] = Array.Empty<byte>(),
            ["/api/status"] = Encoding.UTF8.GetBytes("  "),
        });
        var api = new ApiClient(server.BaseUrl);

        var cfg = await api.GetConfigAsync();
        var status = await api.GetStatusAsync();

        Assert.False(cfg.Announcement.Enabled);
        Assert.Empty(cfg.Modpacks.List);
        Assert.Null(cfg.Update);
        Assert.False(status.Online);
        Assert.Null(status.AnnouncementInfo);
    }

    [Fact]
    public async Task DownloadFileAsync_WritesIntoNewFolderAndReportsUpToTotal()
    {
        var bytes = new byte[200_000];
        // The fixed seed makes the content the same on every run.
        new Random(1).NextBytes(bytes);
        using var server = new TestServer(new Dictionary<string, byte[]> { ["/f.bin"] = bytes });
        // Two folder levels under temp that don't exist yet, so the download itself must create
        // them.
        var dest = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "sub", "f.bin");
        var progress = new Recorder<(long received, long total)>();

        await new ApiClient(server.BaseUrl).DownloadFileAsync(server.BaseUrl + "/f.bin", dest, progress, default);

        Assert.Equal(bytes, File.ReadAllBytes(dest));
        // TestServer sends Content-Length, so the last report must be (received, total) = (200000,
        // 200000).
        Assert.Equal((200_000L, 200_000L), progress.Items.Last());
        // Removes the GUID folder, two levels above the file.
        Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(dest))!, true);
    }

    [Fact]
    public async Task DownloadFileAsync_ThrowsOnNotFound()
    {
        using var server = new TestServer(new Dictionary<string, byte[]>());
        var dest = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");

        // TestServer answers 404 for unknown paths, and the client must raise
        // HttpRequestException. A null progress must also be accepted.
        await Assert.ThrowsAsync<HttpRequestException>(() =>
            new ApiClient(server.BaseUrl).DownloadFileAsync(server.BaseUrl + "/missing.zip", dest, null, default));
    }
}
