/*
 * Round-trips settings through the real settings.json. Deleting it first makes Load return the
 * defaults, which are checked; then changed values are saved, read back, and the file is removed
 * again.
 */
using GarvoLor.Services;

namespace GarvoLor.Tests;

public class SettingsStoreTests
{
    [Fact]
    public void SavedChangeComesBackAndMissingFileGivesDefaults()
    {
        var file = Path.Combine(DataPaths.Config, "settings.json");
        File.Delete(file);

        var defaults = SettingsStore.Load();
        Assert.Equal((2048, "1280 × 720", false, "", true, ""),
            (defaults.MemoryMb, defaults.Resolution, defaults.Fullscreen, defaults.JvmArgs, defaults.AutoConnect, defaults.JavaPath));
        Assert.Equal("http://localhost:8080", defaults.ApiBaseUrl);

        defaults.MemoryMb = 6144;
        defaults.Fullscreen = true;
        defaults.JvmArgs = "-XX:+UseG1GC";
        defaults.JavaPath = "/opt/java/bin/java";
        SettingsStore.Save(defaults);
        var loaded = SettingsStore.Load();
        // The file is deleted before the asserts, so a failing assert doesn't leave it behind for
        // the next Load.
        File.Delete(file);

        Assert.Equal((6144, true, "-XX:+UseG1GC", "/opt/java/bin/java"),
            (loaded.MemoryMb, loaded.Fullscreen, loaded.JvmArgs, loaded.JavaPath));
    }
}
