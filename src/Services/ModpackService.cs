/*
 * Installs a modpack in a fixed order. It downloads the zip to a cache path keyed by id and
 * version, verifies its SHA-1 when one is given, extracts it over the instance folder, and only
 * then writes instance.json. Because the record is written last, a failed download, checksum or
 * extraction leaves the previous record as it was. Byte counts from the client become percent and
 * message reports on the caller's IProgress.
 */
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using GarvoLor.Models;

namespace GarvoLor.Services;

/// <summary>
/// 整合包安装与更新：下载、SHA-1 校验、解压到实例目录、记录版本。
/// </summary>
public class ModpackService
{
    private readonly ApiClient _api;

    public ModpackService(ApiClient api)
    {
        _api = api;
    }

    /// <summary>已安装的实例；从未安装时为 null。</summary>
    public InstalledInstance? GetInstalled(string id)
    {
        var file = DataPaths.InstanceFile(id);
        if (!File.Exists(file)) return null;
        // A file that holds JSON null also yields null here.
        return JsonSerializer.Deserialize<InstalledInstance>(File.ReadAllText(file));
    }

    public async Task InstallAsync(ModpackInfo pack, IProgress<ModpackProgress> progress, CancellationToken ct)
    {
        var zip = DataPaths.DownloadCache(pack.Id, pack.Version);
        double percent = 0;
        // Without a Content-Length (total -1) the percent stays where it was.
        var download = new Progress<(long received, long total)>(p =>
        {
            // The captured percent carries into the later reports, so checking and extracting show
            // the last download value. For example, 512 of 1024 bytes gives 50.
            if (p.total > 0) percent = p.received * 100.0 / p.total;
            var message = p.total > 0
                ? $"下载中 {Mb(p.received)} / {Mb(p.total)}"
                : $"下载中 {Mb(p.received)}";
            progress.Report(new ModpackProgress { Percent = percent, Message = message });
        });
        await _api.DownloadFileAsync(pack.DownloadUrl, zip, download, ct);

        if (!string.IsNullOrWhiteSpace(pack.Sha1))
        {
            progress.Report(new ModpackProgress { Percent = percent, Message = "校验文件…" });
            string actual;
            await using (var stream = File.OpenRead(zip))
                actual = Convert.ToHexString(await SHA1.HashDataAsync(stream, ct));
            // ToHexString returns uppercase, while the expected hash may be lowercase, as in the
            // tests.
            if (!actual.Equals(pack.Sha1, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("文件校验失败（SHA-1 不一致），请重试。");
        }

        progress.Report(new ModpackProgress { Percent = percent, Message = "解压中…" });
        var dir = DataPaths.InstanceDir(pack.Id);
        // overwriteFiles lets a newer version replace files with the same path. Files that only an
        // older zip contained stay in place.
        await Task.Run(() => ZipFile.ExtractToDirectory(zip, dir, overwriteFiles: true), ct);

        var instance = new InstalledInstance { Id = pack.Id, Version = pack.Version };
        await File.WriteAllTextAsync(DataPaths.InstanceFile(pack.Id), JsonSerializer.Serialize(instance), ct);
        progress.Report(new ModpackProgress { Percent = 100, Message = "安装完成" });
    }

    /// <summary>
    /// For example, 1572864 bytes gives "1.5 MB", and 1536 bytes gives "0.0 MB".
    /// </summary>
    private static string Mb(long bytes) => (bytes / 1024.0 / 1024).ToString("0.0") + " MB";
}
