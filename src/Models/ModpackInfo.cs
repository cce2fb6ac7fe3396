/*
 * One downloadable modpack. ModpackService uses Id and Version to name the cache file and the
 * instance, DownloadUrl to fetch the zip, and Sha1 as hex compared case-insensitively; an empty
 * Sha1 skips verification.
 */
namespace GarvoLor.Models;

/// <summary>
/// 一个整合包。
/// </summary>
public class ModpackInfo
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string McVersion { get; set; } = "";
    public string Loader { get; set; } = "";
    public string LoaderVersion { get; set; } = "";
    public string Version { get; set; } = "";
    public string Sha1 { get; set; } = "";
    public long SizeBytes { get; set; }
    public string DownloadUrl { get; set; } = "";
    public string ReleaseNotes { get; set; } = "";
    public bool Recommended { get; set; }
    public string UpdatedAt { get; set; } = "";
}
