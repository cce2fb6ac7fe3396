/*
 * Checks the DataPaths layout: the data root sits beside the executable, ids and versions become
 * single path segments, and the config folder exists.
 */
using GarvoLor.Services;

namespace GarvoLor.Tests;

public class DataPathsTests
{
    [Fact]
    public void RootIsBesideTheExeWhenWritable() =>
        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "GarvoLorData"), DataPaths.Root);

    [Fact]
    public void PathsMakeNamesSafe()
    {
        // "a//b" becomes "a_b" and the leading slash of "/x" is dropped, so each id stays one
        // folder level below Instances.
        Assert.Equal(Path.Combine(DataPaths.Instances, "a_b"), DataPaths.InstanceDir("a//b"));
        Assert.Equal(Path.Combine(DataPaths.Instances, "x", "instance.json"), DataPaths.InstanceFile("/x"));
        Assert.Equal(Path.Combine(DataPaths.Downloads, "pack-1.0.zip"), DataPaths.DownloadCache("pack", "1.0"));
        // Using DataPaths is enough for the config folder to exist; SettingsStore.Save relies on
        // this.
        Assert.True(Directory.Exists(DataPaths.Config));
    }
}
