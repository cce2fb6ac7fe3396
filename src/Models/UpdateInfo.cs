/*
 * Launcher self-update data; versions and dates stay as the raw strings the server sends.
 */
namespace GarvoLor.Models;

/// <summary>
/// 启动器自身的更新信息。
/// </summary>
public class UpdateInfo
{
    public string LatestVersion { get; set; } = "";
    public bool ForceUpdate { get; set; }
    public string DownloadUrl { get; set; } = "";
    public string ReleaseNotes { get; set; } = "";
    public string PublishedAt { get; set; } = "";
}
