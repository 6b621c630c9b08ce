/*
 * Keeps a per-job run history as JSON Lines. Append writes one serialized JobRun per line to a
 * file named after the job ID, and Read parses that file back newest first. Summarize derives
 * counts, success rate, average duration and the current failure streak from up to 1000 newest
 * runs, and Clear deletes the file. Append, Read and Clear swallow I/O errors, so a broken log
 * gives an empty history instead of an exception.
 */
using Newtonsoft.Json;
using InsightPy.Models;

namespace InsightPy.Services
{
    /// <summary>
    /// ジョブ実行履歴を監視対象ごとに jsonl で記録する
    ///（%APPDATA%\InsightPy\runs\{jobId}.jsonl）。
    /// </summary>
    public sealed record JobRunSummary(
        int TotalRuns, int OkRuns, double SuccessRate, long AvgDurationMs,
        int ConsecutiveFailures, DateTime? LastRunAt, string LastResult);

    public static class JobRunLog
    {
        private static string PathFor(string jobId) =>
            Path.Combine(AppPaths.JobRunsDir, jobId + ".jsonl");

        /// <summary>run を jsonl に追記する。</summary>
        public static void Append(JobRun run)
        {
            try
            {
                AppPaths.EnsureDir(AppPaths.JobRunsDir);
                var json = JsonConvert.SerializeObject(run, Formatting.None);
                // Formatting.None keeps each object on one line, and Read relies on that to parse
                // the file line by line.
                File.AppendAllText(PathFor(run.JobId), json + "\n");
            }
            catch { /* ログ記録の失敗は処理を止めない */ }
        }

        /// <summary>指定ジョブの履歴を新しい順に最大 max 件返す。</summary>
        public static List<JobRun> Read(string jobId, int max = 200)
        {
            var list = new List<JobRun>();
            try
            {
                var path = PathFor(jobId);
                if (!File.Exists(path)) return list;
                foreach (var line in File.ReadLines(path))
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    try
                    {
                        var r = JsonConvert.DeserializeObject<JobRun>(line);
                        if (r != null) list.Add(r);
                    }
                    catch { /* 壊れた行はスキップ */ }
                }
            }
            catch { }
            // 追記順（古い順）なので反転して「新しい順」にし、件数を絞る
            list.Reverse();
            // A zero or negative max returns an empty list.
            return list.Take(max).ToList();
        }

        /// <summary>指定ジョブの履歴サマリ（最大 1000 件から算出）。</summary>
        public static JobRunSummary Summarize(string jobId)
        {
            var runs = Read(jobId, 1000);
            if (runs.Count == 0)
                return new JobRunSummary(0, 0, 0, 0, 0, null, "");
            int ok = runs.Count(r => r.AllOk);
            // The cast truncates, so durations of 100 and 101 ms give 100.
            var avg = (long)runs.Average(r => r.DurationMs);
            int consec = 0;
            // Runs are newest first, so this counts failures up to the latest success: [fail,
            // fail, ok, fail] gives 2.
            foreach (var r in runs) { if (r.AllOk) break; consec++; }
            var last = runs[0];
            return new JobRunSummary(
                runs.Count, ok,
                runs.Count == 0 ? 0 : (double)ok / runs.Count * 100.0,
                avg, consec, last.FinishedAt, last.Result);
        }

        /// <summary>指定ジョブの履歴を消去する。</summary>
        public static void Clear(string jobId)
        {
            try
            {
                var path = PathFor(jobId);
                if (File.Exists(path)) File.Delete(path);
            }
            catch { }
        }
    }
}
