/*
 * Runs ModpackService.InstallAsync end to end against TestServer for three cases: a normal
 * install, a checksum mismatch, and an upgrade over an earlier version. Each test uses a fresh
 * GUID-based id, so instance folders left by other runs don't interfere. Zip builds a one-entry
 * archive in memory, and Pack builds the matching ModpackInfo.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using GarvoLor.Models;
using GarvoLor.Services;

namespace GarvoLor.Tests;

public class ModpackServiceTests
{
    /// <summary>A zip with one file at the given entry path.</summary>
    private static byte[] Zip(string entry, string text)
    {
        using var ms = new MemoryStream();
        // The archive must be disposed before ToArray, because disposing writes its central
        // directory; the inner using closes the entry before that.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
        using (var w = new StreamWriter(zip.CreateEntry(entry).Open()))
            w.Write(text);
        return ms.ToArray();
    }

    /// <summary>
    /// The URL matches the /{id}-{version}.zip route each test registers. The default hash is the
    /// real SHA-1 in lowercase, while the service's hex is uppercase, so the case-insensitive
    /// comparison is exercised.
    /// </summary>
    private static ModpackInfo Pack(TestServer server, string id, string version, byte[] zip, string? sha1 = null) => new()
    {
        Id = id,
        Version = version,
        DownloadUrl = $"{server.BaseUrl}/{id}-{version}.zip",
        Sha1 = sha1 ?? Convert.ToHexString(SHA1.HashData(zip)).ToLowerInvariant(),
    };

    [Fact]
    public async Task InstallAsync_ExtractsRecordsVersionAndReaches100()
    {
        var id = "t-" + Guid.NewGuid().ToString("N");
        var zip = Zip("mods/a.txt", "hello");
        using var server = new TestServer(new() { [$"/{id}-1.0.zip"] = zip });
        var service = new ModpackService(new ApiClient(server.BaseUrl));
        var progress = new Recorder<ModpackProgress>();

        await service.InstallAsync(Pack(server, id, "1.0", zip), progress, default);

        Assert.Equal("hello", File.ReadAllText(Path.Combine(DataPaths.InstanceDir(id), "mods", "a.txt")));
        Assert.Equal("1.0", service.GetInstalled(id)!.Version);
        // Percent 100 comes only from the final report, which follows writing instance.json.
        Assert.Equal(100, progress.Items.Max(p => p.Percent));
    }

    [Fact]
    public async Task InstallAsync_WrongSha1ThrowsBeforeAnythingIsInstalled()
    {
        var id = "t-" + Guid.NewGuid().ToString("N");
        var zip = Zip("mods/a.txt", "hello");
        using var server = new TestServer(new() { [$"/{id}-1.0.zip"] = zip });
        var service = new ModpackService(new ApiClient(server.BaseUrl));

        // Forty zeros is a hex string of SHA-1 length that doesn't match the zip.
        await Assert.ThrowsAsync<InvalidDataException>(() =>
            service.InstallAsync(Pack(server, id, "1.0", zip, sha1: new string('0', 40)), new Recorder<ModpackProgress>(), default));

        // Neither the record nor the extracted file may exist, which shows the check runs before
        // extraction.
        Assert.Null(service.GetInstalled(id));
        Assert.False(File.Exists(Path.Combine(DataPaths.InstanceDir(id), "mods", "a.txt")));
    }

    [Fact]
    public async Task InstallAsync_NewerVersionReplacesTheRecordedOneAndItsFiles()
    {
        var id = "t-" + Guid.NewGuid().ToString("N");
        var v1 = Zip("config/c.txt", "one");
        var v2 = Zip("config/c.txt", "two");
        using var server = new TestServer(new() { [$"/{id}-1.0.zip"] = v1, [$"/{id}-2.0.zip"] = v2 });
        var service = new ModpackService(new ApiClient(server.BaseUrl));

        await service.InstallAsync(Pack(server, id, "1.0", v1), new Recorder<ModpackProgress>(), default);
        // Both zips hold the same file path under the same id, so the second install must
        // overwrite both the record and the file contents.
        await service.InstallAsync(Pack(server, id, "2.0", v2), new Recorder<ModpackProgress>(), default);

        Assert.Equal("2.0", service.GetInstalled(id)!.Version);
        Assert.Equal("two", File.ReadAllText(Path.Combine(DataPaths.InstanceDir(id), "config", "c.txt")));
    }
}
