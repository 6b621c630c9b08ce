/*
 * Holds the app's folders and files in one place. Workspace, under Documents, is the script
 * working folder. DataDir, under roaming AppData, holds every JSON store, the job run records,
 * scheduled files and logs. Both roots are computed once when the type loads, while each file path
 * is recombined from DataDir on every access. None of the getters creates anything, so callers
 * writing there run EnsureDir first.
 */
using System.IO;

namespace InsightPy.Services;

/// <summary>保存先および作業フォルダを 1 箇所に集めて置く。</summary>
public static class AppPaths
{
    /// <summary>スクリプトの作業フォルダ（生成物の保存先）。ドキュメントの InsightPy。</summary>
    public static string Workspace { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "InsightPy");

    public static string DataDir { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "JalneDor", "InsightPy");

    public static string ScriptsFile => Path.Combine(DataDir, "scripts.json");
    public static string FoldersFile => Path.Combine(DataDir, "folders.json");
    public static string SettingsFile => Path.Combine(DataDir, "settings.json");
    public static string EditorSettingsFile => Path.Combine(DataDir, "editor.json");
    public static string SchedulesFile => Path.Combine(DataDir, "schedules.json");
    public static string JobsFile => Path.Combine(DataDir, "jobs.json");
    /// <summary>ジョブの結果記録のフォルダ。</summary>
    public static string JobRunsDir => Path.Combine(DataDir, "job-runs");
    public static string ProgressFile => Path.Combine(DataDir, "progress.json");
    public static string AiSettingsFile => Path.Combine(DataDir, "ai-settings.json");
    public static string AssetsFile => Path.Combine(DataDir, "assets.json");
    public static string ScheduledDir => Path.Combine(DataDir, "scheduled");
    public static string LogsDir => Path.Combine(DataDir, "logs");

    /// <summary>保存先のフォルダを作る。既にあれば何もしない。例外は捨てる。</summary>
    public static string EnsureDir(string dir)
    {
        // Any failure, such as an access error or a bad path, is swallowed. The path is still
        // returned, so callers must cope with later write errors when the folder is missing.
        try { Directory.CreateDirectory(dir); } catch { }

        return dir;
    }
}
