using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace InsightPy.Services;

/// <summary>
/// レッスンの進捗（達成済み）をローカルに保存します。
/// </summary>
public static class ProgressStore
{
    private static HashSet<string>? _done;

    private static HashSet<string> Done => _done ??= Load();

    public static bool IsDone(string lessonId) => Done.Contains(lessonId);

    public static void SetDone(string lessonId, bool done)
    {
        if (string.IsNullOrEmpty(lessonId)) return;
        // Add and Remove return false when the set is unchanged, so marking an already-done
        // lesson, or clearing one that is not done, skips the file write.
        if (done ? Done.Add(lessonId) : Done.Remove(lessonId)) Save();
    }

    public static bool Toggle(string lessonId)
    {
        var next = !IsDone(lessonId);
        SetDone(lessonId, next);
        return next;
    }

    public static int CountDone(IEnumerable<string> lessonIds) => lessonIds.Count(IsDone);

    private static HashSet<string> Load()
    {
        try
        {
            if (File.Exists(AppPaths.ProgressFile))
            {
                var json = File.ReadAllText(AppPaths.ProgressFile);
                var list = JsonConvert.DeserializeObject<List<string>>(json);
                if (list != null) return new HashSet<string>(list);
            }
        }
        catch { }
        // A file holding the JSON null also lands here and counts as empty progress.
        return new HashSet<string>();
    }

    private static void Save()
    {
        try
        {
            AppPaths.EnsureDir(AppPaths.DataDir);
            File.WriteAllText(AppPaths.ProgressFile,
                JsonConvert.SerializeObject(Done.ToList(), Formatting.Indented));
        }
        catch { }
    }
}
