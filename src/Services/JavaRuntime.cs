namespace GarvoLor.Services;

/// <summary>
/// 扫描到的 Java 运行时：可执行文件路径与 release 文件中的版本（无则为 ""）。
/// </summary>
public record JavaRuntime(string Path, string Version);
