/*
 * Checks how Loc looks up texts and switches language, what file name a ScriptItem derives from
 * its Name, and how UsageGuide groups its items into sections. The Loc test writes the settings
 * file before switching, then reads the JSON back to see that only Language changed.
 */
using InsightPy.Models;
using InsightPy.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace InsightPy.Tests;

/// <summary>Texts (Loc), script file names and the usage guide.</summary>
public class TextTests
{
    [Fact]
    public void LocFallsBackToTheKeyFormatsAndKeepsTheLanguage()
    {
        AppPaths.EnsureDir(AppPaths.DataDir);
        // Theme and Other are seeded so the later read-back shows that SetLanguage keeps keys it
        // does not own.
        File.WriteAllText(AppPaths.SettingsFile, "{\"Language\": \"EN\", \"Theme\": \"Light\", \"Other\": 7}");
        Loc.Instance.SetLanguage("EN");
        Loc.Instance.SetLanguage("JA");
        Assert.Equal("無料版", Loc.Instance.Get("Plan.FreeBadge"));
        var saved = JObject.Parse(File.ReadAllText(AppPaths.SettingsFile));
        Assert.Equal(("JA", "Light", 7), ((string?)saved["Language"], (string?)saved["Theme"], (int?)saved["Other"]));
        var changed = new List<string?>();
        Loc.Instance.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        // The recorded events show that "fr" raises nothing, so only Toggle, from JA to EN, fires
        // Item[] and then Language.
        Loc.Instance.SetLanguage("fr");
        Loc.Instance.Toggle();
        Assert.Equal("EN", Loc.Instance.Language);
        Assert.Equal(new[] { "Item[]", "Language" }, changed);
        Assert.Equal("EN", (string?)JObject.Parse(File.ReadAllText(AppPaths.SettingsFile))["Language"]);
        Assert.Equal("Trial · 12 days left", Loc.Instance.Format("Plan.TrialBadge", 12));
        Assert.Equal("Copy selected rows", Loc.Instance["JobLog.CopyRows"]);
        // An unknown key comes back as the key itself.
        Assert.Equal("No.Such.Key", Loc.Instance.Get("No.Such.Key"));
    }

    /// <summary>
    /// A slash becomes an underscore, a trailing dot or ".PY" ends as one ".py", and a blank name
    /// gives "script.py".
    /// </summary>
    [Theory]
    [InlineData("report", "report.py")]
    [InlineData("Main.PY", "Main.py")]
    [InlineData("a/b", "a_b.py")]
    [InlineData("x.", "x.py")]
    [InlineData("  ", "script.py")]
    public void ScriptFileNameGetsOnePyExtension(string name, string file)
        => Assert.Equal(file, new ScriptItem { Name = name }.FileName);

    [Fact]
    public void UsageGuideSplitsIntoSectionsInOrder()
    {
        var sections = UsageGuide.Sections("EN");
        Assert.Equal("Get started", sections[0]);
        Assert.Equal(sections.Count, sections.Distinct().Count());
        var first = UsageGuide.InSection("EN", sections[0]);
        Assert.Equal(sections[0], first[0].Section);
        // Only the first item of a section carries the section title; the rest have null.
        Assert.All(first.Skip(1), i => Assert.Null(i.Section));
        // The per-section counts add up to the whole guide.
        Assert.Equal(UsageGuide.Get("EN").Count, sections.Sum(s => UsageGuide.InSection("EN", s).Count));
        Assert.Empty(UsageGuide.InSection("EN", "No such section"));
        Assert.Equal(UsageGuide.Get("JA").Count, UsageGuide.Get("EN").Count);
    }
}
