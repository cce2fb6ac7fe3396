/*
 * Locally saved launcher preferences; these initializers are what SettingsStore.Load returns when
 * no settings file exists, as SettingsStoreTests checks.
 */
namespace GarvoLor.Models;

/// <summary>
/// 本地设置（settings.json）。
/// </summary>
public class LauncherSettings
{
    /// <summary>账户名为占位。</summary>
    public string AccountName { get; set; } = "Player";
    public string JavaPath { get; set; } = "";
    public int MemoryMb { get; set; } = 2048;
    public string Resolution { get; set; } = "1280 × 720";
    public bool Fullscreen { get; set; }
    public string JvmArgs { get; set; } = "";
    public bool AutoConnect { get; set; } = true;
    /// <summary>启动器服务端接口地址。</summary>
    public string ApiBaseUrl { get; set; } = "http://localhost:8080";
}
