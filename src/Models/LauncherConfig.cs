/*
 * Launcher configuration from the server. Nested objects and collections start as empty instances,
 * so they can be read without null checks; only Update is nullable and stays null when the
 * response has none.
 */
namespace GarvoLor.Models;

/// <summary>
/// 启动器配置（GET /api/config）。
/// </summary>
public class LauncherConfig
{
    public string ServerName { get; set; } = "";
    public string ServerAddress { get; set; } = "";
    public string Address { get; set; } = "";
    public string MinLauncherVersion { get; set; } = "";
    public string News { get; set; } = "";
    public Dictionary<string, string> DownloadUrls { get; set; } = new();
    public AnnouncementInfo Announcement { get; set; } = new();
    public ModpackManifest Modpacks { get; set; } = new();
    public UpdateInfo? Update { get; set; }
}
