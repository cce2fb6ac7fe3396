/*
 * Finds Java executables by building an ordered list of candidate bin folders and keeping each
 * existing executable once. The search order is the launcher's own jre folder, then JAVA_HOME,
 * then every PATH entry, then on Windows each runtime under Program Files\Java and Eclipse
 * Adoptium. Each hit's version comes from the release file one level above its bin folder.
 */
using System.IO;

namespace GarvoLor.Services;

/// <summary>
/// 扫描本机 Java：启动器自带 jre、JAVA_HOME、PATH，以及 Windows 下 Program Files 的 Java 与 Eclipse Adoptium。
/// </summary>
public static class JavaScanner
{
    public static List<JavaRuntime> Scan()
    {
        // On Windows it looks for javaw.exe, the launcher without a console window; elsewhere it
        // looks for plain java.
        string exe = OperatingSystem.IsWindows() ? "javaw.exe" : "java";
        var binDirs = new List<string>();
        binDirs.AddRange(BinDirsIn(DataPaths.Jre));
        var javaHome = Environment.GetEnvironmentVariable("JAVA_HOME");
        if (!string.IsNullOrWhiteSpace(javaHome)) binDirs.Add(Path.Combine(javaHome, "bin"));
        binDirs.AddRange((Environment.GetEnvironmentVariable("PATH") ?? "")
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries));
        if (OperatingSystem.IsWindows())
        {
            var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            binDirs.AddRange(BinDirsIn(Path.Combine(programFiles, "Java")));
            binDirs.AddRange(BinDirsIn(Path.Combine(programFiles, "Eclipse Adoptium")));
        }

        // Case is ignored only on Windows, matching its file system. The same runtime reached
        // twice, for example through JAVA_HOME and PATH, is listed once, and its first position in
        // the search order wins.
        var seen = new HashSet<string>(OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        var found = new List<JavaRuntime>();
        foreach (var bin in binDirs)
        {
            // GetFullPath resolves relative PATH entries and ".." segments, so equal locations
            // produce equal strings for the duplicate check.
            var path = Path.GetFullPath(Path.Combine(bin, exe));
            if (!File.Exists(path) || !seen.Add(path)) continue;
            found.Add(new JavaRuntime(path, ReadVersion(Path.Combine(bin, "..", "release"))));
        }
        return found;
    }

    /// <summary>目录下每个运行时的 bin 目录。</summary>
    private static IEnumerable<string> BinDirsIn(string dir) =>
        Directory.Exists(dir)
            ? Directory.GetDirectories(dir).Select(home => Path.Combine(home, "bin"))
            : Enumerable.Empty<string>();

    /// <summary>release 文件中的 JAVA_VERSION，例如 JAVA_VERSION="17.0.2" 得 "17.0.2"。</summary>
    private static string ReadVersion(string releaseFile)
    {
        if (!File.Exists(releaseFile)) return "";
        // The first JAVA_VERSION line wins. A missing file or a file without that line gives an
        // empty version rather than an error.
        foreach (var line in File.ReadLines(releaseFile))
            if (line.StartsWith("JAVA_VERSION="))
                return line["JAVA_VERSION=".Length..].Trim().Trim('"');
        return "";
    }
}
