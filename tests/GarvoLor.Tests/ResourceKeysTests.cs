/*
 * Checks that every brush key used in view code is defined in App.xaml. It walks up from the test
 * output folder to the solution file and collects every x:Key in App.xaml. It then scans each file
 * under src/Views for keys in FindResource calls, in switch arms that return a key pair, and in
 * DynamicResource markup, and asserts that none is undefined.
 */
using System.Text.RegularExpressions;

namespace GarvoLor.Tests;

public class ResourceKeysTests
{
    [Fact]
    public void EveryBrushKeyTheViewsUseIsDefinedInApp()
    {
        var src = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(src, "GarvoLor.slnx"))) src = Path.GetDirectoryName(src)!;
        src = Path.Combine(src, "src");
        var defined = Regex.Matches(File.ReadAllText(Path.Combine(src, "App.xaml")), "x:Key=\"(\\w+)\"")
            .Select(m => m.Groups[1].Value).ToHashSet();

        var used = new HashSet<string>();
        foreach (var file in Directory.GetFiles(Path.Combine(src, "Views")))
        {
            var text = File.ReadAllText(file);
            // FindResource("Key") and FindResource(cond ? "A" : "B")
            foreach (Match call in Regex.Matches(text, "FindResource\\(([^()]*)\\)"))
                foreach (Match key in Regex.Matches(call.Groups[1].Value, "\"(\\w+)\""))
                    used.Add(key.Groups[1].Value);
            // switch arms that pick a pair of keys: "urgent" => ("UrgentSoft", "Urgent")
            foreach (Match pair in Regex.Matches(text, "=> \\(\"(\\w+)\", \"(\\w+)\"\\)"))
                used.UnionWith(new[] { pair.Groups[1].Value, pair.Groups[2].Value });
            foreach (Match key in Regex.Matches(text, "\\{DynamicResource (\\w+)\\}"))
                used.Add(key.Groups[1].Value);
        }

        // Requiring "Urgent" shows the patterns still match real code; otherwise an empty used set
        // would pass trivially.
        Assert.Contains("Urgent", used);
        Assert.Empty(used.Except(defined));
    }
}
