/*
 * Catalogue of modpacks; Default holds one entry's Id.
 */
namespace GarvoLor.Models;

/// <summary>
/// 整合包目录。
/// </summary>
public class ModpackManifest
{
    public string Default { get; set; } = "";
    public List<ModpackInfo> List { get; set; } = new();
}
