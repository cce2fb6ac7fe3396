/*
 * Fixes one data root for the launcher when the type is first used, and derives every subfolder
 * path from it. The root is a GarvoLorData folder next to the executable if a probe file can be
 * written there, and otherwise GarvoLorData under the user's roaming application-data folder.
 * Static field initializers run in textual order before the static constructor, so Root is
 * resolved before the subfolder paths are combined and before EnsureCreated creates them.
 * Per-instance and download-cache paths are built from ids with file-name-invalid characters
 * removed.
 */
using System.IO;

namespace GarvoLor.Services;

/// <summary>
/// 启动器数据目录。优先 exe 同级 GarvoLorData，便携包安装在 Program Files 时可能无写权限，
/// 则退回到 %AppData%\GarvoLorData。
/// </summary>
public static class DataPaths
{
    /// <summary>
    /// Root must stay declared above the other fields. If it moved below them, they would combine a
    /// null Root and throw during type initialization.
    /// </summary>
    public static readonly string Root = ResolveRoot();

    public static readonly string Versions = Path.Combine(Root, "versions");
    public static readonly string Instances = Path.Combine(Root, "instances");
    public static readonly string Libraries = Path.Combine(Root, "libraries");
    public static readonly string Assets = Path.Combine(Root, "assets");
    public static readonly string Jre = Path.Combine(Root, "jre");
    public static readonly string Downloads = Path.Combine(Root, "downloads");
    public static readonly string Mods = Path.Combine(Root, "mods");
    public static readonly string Saves = Path.Combine(Root, "saves");
    public static readonly string Resourcepacks = Path.Combine(Root, "resourcepacks");
    public static readonly string Shaderpacks = Path.Combine(Root, "shaderpacks");
    public static readonly string Screenshots = Path.Combine(Root, "screenshots");
    public static readonly string Logs = Path.Combine(Root, "logs");
    public static readonly string Config = Path.Combine(Root, "config");

    static DataPaths()
    {
        EnsureCreated();
    }

    private static string ResolveRoot()
    {
        string preferred = Path.Combine(AppContext.BaseDirectory, "GarvoLorData");
        // Writability is proven by actually creating the folder and writing to it, not by checking
        // permissions.
        if (IsWritable(preferred)) return preferred;

        string fallback = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "GarvoLorData");
        // Unlike the probe, this call is not wrapped in a try. If it throws, DataPaths fails to
        // initialize, and every later use throws TypeInitializationException.
        Directory.CreateDirectory(fallback);
        return fallback;
    }

    private static bool IsWritable(string dir)
    {
        try
        {
            Directory.CreateDirectory(dir);
            string probe = Path.Combine(dir, ".write-probe");
            File.WriteAllText(probe, "ok");
            File.Delete(probe);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static void EnsureCreated()
    {
        foreach (var dir in new[] { Root, Versions, Instances, Libraries, Assets, Jre, Downloads, Mods, Saves, Resourcepacks, Shaderpacks, Screenshots, Logs, Config })
        {
            // Each folder is attempted on its own, so one that cannot be created does not stop the
            // rest.
            try { Directory.CreateDirectory(dir); } catch { }
        }
    }

    public static string InstanceDir(string id) => Path.Combine(Instances, Sanitize(id));

    public static string InstanceFile(string id) => Path.Combine(InstanceDir(id), "instance.json");

    public static string DownloadCache(string id, string version) =>
        Path.Combine(Downloads, $"{Sanitize(id)}-{Sanitize(version)}.zip");

    private static string Sanitize(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        // Invalid characters act as separators, and the empty runs are dropped. For example,
        // "a:b::c" becomes "a_b_c" and ":x" becomes "x". An id made only of invalid characters
        // becomes "", and InstanceDir then returns the Instances folder itself.
        var parts = name.Split(invalid, StringSplitOptions.RemoveEmptyEntries);
        return string.Join("_", parts);
    }
}
