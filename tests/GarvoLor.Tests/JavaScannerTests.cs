/*
 * Plants a fake runtime in the launcher's jre folder, with an empty executable and a release file,
 * and checks that Scan reports it exactly once with the parsed version.
 */
using GarvoLor.Services;

namespace GarvoLor.Tests;

public class JavaScannerTests
{
    [Fact]
    public void Scan_FindsRuntimeInLauncherJreWithItsVersion()
    {
        var home = Path.Combine(DataPaths.Jre, "t-" + Guid.NewGuid().ToString("N"));
        var exe = Path.Combine(home, "bin", OperatingSystem.IsWindows() ? "javaw.exe" : "java");
        Directory.CreateDirectory(Path.GetDirectoryName(exe)!);
        File.WriteAllText(exe, "");
        // IMPLEMENTOR comes first, so the parser must skip lines other than JAVA_VERSION.
        File.WriteAllText(Path.Combine(home, "release"), "IMPLEMENTOR=\"Test\"\nJAVA_VERSION=\"21.0.4\"\n");
        try
        {
            var found = JavaScanner.Scan();
            Assert.Single(found, r => r.Path == exe && r.Version == "21.0.4");
        }
        finally
        {
            // Removes the fake runtime even when the assertion fails, so later scans don't find
            // it.
            Directory.Delete(home, true);
        }
    }
}
