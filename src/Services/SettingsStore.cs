/*
 * Keeps LauncherSettings as indented JSON in the config folder. MainWindow calls Load in its
 * constructor, and Save rewrites the whole file.
 */
using System.IO;
using System.Text.Json;
using GarvoLor.Models;

namespace GarvoLor.Services;

/// <summary>
/// 本地设置读写：数据目录 config/settings.json。
/// </summary>
public static class SettingsStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    private static string FilePath => Path.Combine(DataPaths.Config, "settings.json");

    /// <summary>读取设置；文件不存在时返回默认值。</summary>
    public static LauncherSettings Load()
    {
        if (!File.Exists(FilePath)) return new LauncherSettings();
        // A file containing only JSON null gives defaults instead of a null settings object.
        return JsonSerializer.Deserialize<LauncherSettings>(File.ReadAllText(FilePath)) ?? new LauncherSettings();
    }

    /// <summary>写入设置；config 目录由 DataPaths 在首次使用时创建。</summary>
    public static void Save(LauncherSettings settings) =>
        File.WriteAllText(FilePath, JsonSerializer.Serialize(settings, Options));
}
