/*
 * Records which version of a modpack is installed; ModpackService writes it per instance.
 */
namespace GarvoLor.Models;

/// <summary>
/// 已安装的整合包实例（instance.json）。
/// </summary>
public class InstalledInstance
{
    public string Id { get; set; } = "";
    public string Version { get; set; } = "";
}
