using Newtonsoft.Json;
using InsightPy.Models;

namespace InsightPy.Services
{
    /// <summary>
    /// ジョブの登録を %APPDATA%\InsightPy\jobs.json に保存する。
    /// </summary>
    public sealed class JobStore
    {
        /// <summary>
        /// Every job is kept in a single JSON array, so each change rewrites the whole file.
        /// </summary>
        private readonly string _path = AppPaths.JobsFile;

        /// <summary>
        /// A file that cannot be read or parsed gives an empty list, unless strict: then the error
        /// is thrown, so Upsert and Delete never save over jobs they could not read.
        /// </summary>
        public List<InsightJob> Load(bool strict = false)
        {
            try
            {
                if (!File.Exists(_path)) return new List<InsightJob>();
                return JsonConvert.DeserializeObject<List<InsightJob>>(File.ReadAllText(_path))
                       ?? new List<InsightJob>();
            }
            catch when (!strict) { return new List<InsightJob>(); }
        }

        /// <summary>
        /// Unlike Load, this does not catch exceptions, so a failed save reaches the caller instead
        /// of being silently lost.
        /// </summary>
        public void SaveAll(IEnumerable<InsightJob> jobs)
        {
            // データ保存先（%APPDATA% 配下）が消えていても作り直して保存を失敗させない
            Directory.CreateDirectory(AppPaths.DataDir);
            var json = JsonConvert.SerializeObject(jobs, Formatting.Indented);
            // 追加保存・一部更新が多いので、アトミック書き込み（tmp→rename）で
            // 保存途中のクラッシュで jobs.json が破損・消失しないようにする
            var tmp = _path + ".tmp";
            // The full content goes to a side file first; jobs.json is only swapped once that
            // write has finished.
            File.WriteAllText(tmp, json);
            if (File.Exists(_path))
                File.Replace(tmp, _path, null); // アトミック置換（失敗時の中途半端な上書きを防ぐ）
            else
                File.Move(tmp, _path);
        }

        /// <summary>
        /// Read, modify and write with no lock, so two concurrent Upsert or Delete calls can
        /// overwrite each other's change. A job with an unknown Id is appended at the end.
        /// </summary>
        public void Upsert(InsightJob job)
        {
            var all = Load(strict: true);
            var i = all.FindIndex(j => j.Id == job.Id);
            if (i >= 0) all[i] = job; else all.Add(job);
            SaveAll(all);
        }

        public void Delete(string id)
        {
            var all = Load(strict: true);
            // Removes every entry with this Id, including duplicates, and an unknown Id still
            // rewrites the file unchanged.
            all.RemoveAll(j => j.Id == id);
            SaveAll(all);
        }
    }
}
