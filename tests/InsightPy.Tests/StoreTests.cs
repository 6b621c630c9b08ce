/*
 * Checks the file-backed stores: lessons and samples, example scripts, progress, assets, jobs and
 * run history. Most tests write through a store, then parse the saved file directly to confirm
 * what reached disk. The assets and jobs tests also check that a file which fails to parse keeps
 * its text exactly instead of being saved over. Assets, jobs and run logs are removed at the end
 * or in finally blocks, so later tests start empty.
 */
using System.Reflection;
using InsightPy.Models;
using InsightPy.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace InsightPy.Tests;

/// <summary>Lessons, samples, example scripts, progress, assets, jobs and run history.</summary>
public class StoreTests
{
    [Fact]
    public async Task LessonsAndSamplesLoadFromTheShippedFilesWithDifficulty()
    {
        var chapters = LessonStore.Chapters;
        Assert.Contains(chapters, c => c.Section == "基礎");
        Assert.Contains(chapters, c => c.Section == LessonStore.SampleSection);
        // Basic chapters always come before the sample chapters.
        var sections = chapters.Select(c => c.Section).ToList();
        // The last "基礎" chapter must come before the first sample chapter.
        Assert.True(sections.LastIndexOf("基礎") < sections.IndexOf(LessonStore.SampleSection));
        // Each basic lesson's Difficulty must equal LessonDifficulty.Of its Id; algo-linear-search
        // is 2, and an unknown id gives 0.
        Assert.All(chapters.Where(c => c.Section == "基礎").SelectMany(c => c.Lessons),
            l => Assert.Equal(LessonDifficulty.Of(l.Id), l.Difficulty));
        Assert.Equal(2, LessonStore.FindById("algo-linear-search")!.Difficulty);
        Assert.Null(LessonStore.FindById("no-such-lesson"));
        // The Learn tab offers a lesson project whose entry imports its other file, and it runs.
        var project = chapters.Where(c => c.Section == "基礎").SelectMany(c => c.Lessons).Single(l => l.Files is { Count: > 1 });
        Assert.Equal(("adv-project-business", 3), (project.Id, project.Difficulty));
        Assert.False(string.IsNullOrWhiteSpace(project.ProjectName));
        var output = new List<string>();
        // The one basic lesson with more than one file runs as a project, with its first file as
        // the entry. Its output lines must equal ExpectedOutput split on newlines after trailing
        // ones are trimmed.
        var result = await new PythonRuntimeService().RunAsync("", (line, _) => { lock (output) output.Add(line); }, 30, default,
            project.Files!.Select(f => new ProjectFile(f.Name, f.Code)).ToList(), project.Files![0].Name);
        Assert.Equal(0, result.ExitCode);
        Assert.Equal(project.ExpectedOutput.TrimEnd('\n').Split('\n'), output);
        Assert.Equal(0, LessonDifficulty.Of("unknown-id"));
    }

    [Fact]
    public void ExampleScriptsAreListedInNameOrderAndRead()
    {
        // At least two presets come back, sorted by ordinal name. The first one's code has a print
        // call, and a path that does not exist gives text starting with "# " instead of throwing.
        var svc = new PresetService();
        var presets = svc.GetPresets();
        Assert.True(presets.Count >= 2);
        Assert.Equal(presets.Select(p => p.Name).OrderBy(n => n, StringComparer.Ordinal), presets.Select(p => p.Name));
        Assert.Contains("print(", svc.ReadCode(presets[0].Path));
        Assert.StartsWith("# ", svc.ReadCode(Path.Combine(TestEnvironment.Root, "missing.py")));
    }

    [Fact]
    public void ProgressIsToggledCountedAndSaved()
    {
        // Toggle returns the new state: true the first time, false the second. The empty id is not
        // counted as done, so two of the three ids count.
        Assert.True(ProgressStore.Toggle("basic-print"));
        ProgressStore.SetDone("basic-if", true);
        ProgressStore.SetDone("", true);
        Assert.Equal(2, ProgressStore.CountDone(new[] { "basic-print", "basic-if", "basic-variable" }));
        // The saved file is a JSON array of ids, compared after sorting so that order on disk does
        // not matter.
        var saved = JArray.Parse(File.ReadAllText(AppPaths.ProgressFile)).Select(t => (string)t!).ToList();
        Assert.Equal(new[] { "basic-print", "basic-if" }, saved.OrderByDescending(s => s));
        Assert.False(ProgressStore.Toggle("basic-print"));
        ProgressStore.SetDone("basic-if", false);
        Assert.False(ProgressStore.IsDone("basic-if"));
    }

    [Fact]
    public void AssetsMapToVariablesAndAreSavedWithoutPlainSecrets()
    {
        // A name is trimmed, upper-cased and joined with underscores after INSIGHTPY_, so "
        // api-key " gives INSIGHTPY_API_KEY.
        Assert.Equal("INSIGHTPY_API_KEY", AssetsStore.EnvName(" api-key "));
        AssetsStore.Set("api key", "k1", secret: false);
        AssetsStore.Set("Mail Host", "smtp.local", secret: false);
        AssetsStore.Set("mail host", "smtp.example", secret: false);   // same name, other case: replaces
        AssetsStore.Set("password", "s3cret", secret: true);
        try
        {
            // EnvCollision returns the existing asset whose variable a new name would share.
            // "API-KEY" maps to the same variable as "api key", while "API KEY" is that same asset
            // by name, differing only in case, so it gives null.
            Assert.Equal("api key", AssetsStore.EnvCollision("API-KEY"));
            Assert.Null(AssetsStore.EnvCollision("API KEY"));
            Assert.Null(AssetsStore.EnvCollision("new name"));
            var env = AssetsStore.GetEnvironment();
            Assert.Equal("k1", env["INSIGHTPY_API_KEY"]);
            Assert.Equal("smtp.example", env["INSIGHTPY_MAIL_HOST"]);
            var saved = JArray.Parse(File.ReadAllText(AppPaths.AssetsFile));
            // The first spelling "Mail Host" is kept as the name while its value is replaced, and
            // the secret is saved with an empty Value so its text appears nowhere in the file.
            Assert.Equal(new[] { "api key", "Mail Host", "password" }, saved.Select(t => (string)t["Name"]!));
            var secret = saved.Single(t => (string)t["Name"]! == "password");
            Assert.Equal("", (string)secret["Value"]!);
            Assert.DoesNotContain("s3cret", File.ReadAllText(AppPaths.AssetsFile));
        }
        finally
        {
            // Removal matches names regardless of case, leaving an empty list that is saved as [].
            AssetsStore.Remove("API KEY");
            AssetsStore.Remove("mail host");
            AssetsStore.Remove("password");
        }
        Assert.Empty(AssetsStore.All);
        Assert.Equal("[]", File.ReadAllText(AppPaths.AssetsFile).Trim());

        // A file that cannot be read, as found at start, is not saved over by the next change.
        var cache = typeof(AssetsStore).GetField("_cache", BindingFlags.NonPublic | BindingFlags.Static)!;
        // The private static fields are reached by reflection: clearing _cache forces a reload
        // from the broken file, and resetting _unreadable afterwards lets later tests save again.
        var unreadable = typeof(AssetsStore).GetField("_unreadable", BindingFlags.NonPublic | BindingFlags.Static)!;
        const string broken = "[{\"Name\": \"kept\", ";
        File.WriteAllText(AppPaths.AssetsFile, broken);
        cache.SetValue(null, null);
        try
        {
            // Set returns normally here, yet the broken text stays in the file unchanged.
            AssetsStore.Set("new", "1", secret: false);
            Assert.Equal(broken, File.ReadAllText(AppPaths.AssetsFile));
        }
        finally
        {
            File.Delete(AppPaths.AssetsFile);
            cache.SetValue(null, null);
            unreadable.SetValue(null, false);
        }
    }

    [Fact]
    public void JobsAreUpsertedAndDeleted()
    {
        var store = new JobStore();
        var job = new InsightJob { Name = "Daily report", ScriptNames = { "a", "b" } };
        // Upserting the same Id twice updates the job instead of adding one, so two jobs remain,
        // with RetryCount 2 and the script list kept.
        store.Upsert(job);
        job.RetryCount = 2;
        store.Upsert(job);
        store.Upsert(new InsightJob { Name = "Other" });
        var loaded = store.Load();
        Assert.Equal(2, loaded.Count);
        Assert.Equal(2, loaded.Single(j => j.Id == job.Id).RetryCount);
        Assert.Equal(new[] { "a", "b" }, loaded.Single(j => j.Id == job.Id).ScriptNames);
        store.Delete(job.Id);
        Assert.DoesNotContain(store.Load(), j => j.Id == job.Id);
        // Deletes every job so the store holds none before the broken-file check.
        foreach (var j in store.Load()) store.Delete(j.Id);

        // A jobs file that cannot be read is not saved over: the change fails instead.
        File.WriteAllText(AppPaths.JobsFile, "[{\"Name\": \"kept\", ");
        Assert.ThrowsAny<Exception>(() => store.Upsert(new InsightJob { Name = "New" }));
        Assert.Equal("[{\"Name\": \"kept\", ", File.ReadAllText(AppPaths.JobsFile));
        File.Delete(AppPaths.JobsFile);
    }

    /// <summary>
    /// A run that starts at 9:minute and lasts 30 seconds; an ok run counts 2 of 2 steps, a failed
    /// one 1 of 2.
    /// </summary>
    private static JobRun RunOf(string id, int minute, bool ok, long ms) => new()
    {
        JobId = id, JobName = "J", StartedAt = new DateTime(2026, 6, 1, 9, minute, 0),
        FinishedAt = new DateTime(2026, 6, 1, 9, minute, 30), Result = ok ? "Completed" : "StoppedOnError",
        OkCount = ok ? 2 : 1, Total = 2, DurationMs = ms,
    };

    [Fact]
    public void RunHistoryReadsNewestFirstAndSummarizesTheFailureStreak()
    {
        var id = "job-" + Guid.NewGuid().ToString("N")[..6];
        // An id with no log file gives an all-zero summary, a null last run and an empty result.
        Assert.Equal(new JobRunSummary(0, 0, 0, 0, 0, null, ""), JobRunLog.Summarize(id));
        JobRunLog.Append(RunOf(id, 1, ok: true, 1000));
        JobRunLog.Append(RunOf(id, 2, ok: false, 2000));
        // A malformed line between appends is skipped when reading, so three runs remain.
        File.AppendAllText(Path.Combine(AppPaths.JobRunsDir, id + ".jsonl"), "{broken\n");
        JobRunLog.Append(RunOf(id, 3, ok: false, 3000));

        var runs = JobRunLog.Read(id);
        // Read returns the newest first, minutes 3, 2 and 1, and max caps how many come back.
        Assert.Equal(new[] { 3, 2, 1 }, runs.Select(r => r.StartedAt.Minute));
        Assert.Single(JobRunLog.Read(id, max: 1));

        // Worked: 1 ok run of 3 gives 33.33 percent, the mean of 1000, 2000 and 3000 ms is 2000,
        // and the two newest runs failed in a row, so the streak is 2. The last run finished at
        // 9:03:30.
        var s = JobRunLog.Summarize(id);
        Assert.Equal(3, s.TotalRuns);
        Assert.Equal(1, s.OkRuns);
        Assert.Equal(100.0 / 3, s.SuccessRate, 6);
        Assert.Equal(2000, s.AvgDurationMs);
        Assert.Equal(2, s.ConsecutiveFailures);
        Assert.Equal(new DateTime(2026, 6, 1, 9, 3, 30), s.LastRunAt);
        Assert.Equal("StoppedOnError", s.LastResult);

        JobRunLog.Clear(id);
        Assert.Empty(JobRunLog.Read(id));
    }
}
