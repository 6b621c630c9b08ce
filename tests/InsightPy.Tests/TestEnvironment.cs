using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InsightPy.Tests;

/// <summary>Points the user folders at a temporary folder before AppPaths is first read.</summary>
internal static class TestEnvironment
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "insightpy-tests-" + Guid.NewGuid().ToString("N")[..8]);

    public static string SchtasksStore => Path.Combine(Root, "schtasks.json");

    [ModuleInitializer]
    internal static void Init()
    {
        // GetFolderPath answers "" for a folder that does not exist, so both are made first.
        Directory.CreateDirectory(Path.Combine(Root, ".config"));
        Directory.CreateDirectory(Path.Combine(Root, "Documents"));
        Environment.SetEnvironmentVariable("HOME", Root);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, ".config"));
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(Root, "Documents"));
        // Schedules go to the Task Scheduler stand-in, which keeps its tasks here.
        Environment.SetEnvironmentVariable("SCHTASKS_STUB_FILE", SchtasksStore);
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs", "schtasks"))) dir = dir.Parent;
        if (dir != null)
            Environment.SetEnvironmentVariable("PATH", Path.Combine(dir.FullName, "stubs", "schtasks")
                + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }
}
