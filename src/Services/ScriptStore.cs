/*
 * Persists the user's scripts and a separate list of folder names as indented JSON files under the
 * app data directory. The loaders return an empty list when a file is missing, unreadable or holds
 * JSON null, so callers always get a usable list. SaveAll lets write errors reach the caller,
 * while SaveFolders discards them.
 */
using System.Collections.Generic;
using System.IO;
using InsightPy.Models;
using Newtonsoft.Json;

namespace InsightPy.Services
{
    /// <summary>スクリプトを JSON で保存する（オフライン）。</summary>
    public sealed class ScriptStore
    {
        private readonly string _dir = AppPaths.DataDir;
        private readonly string _path = AppPaths.ScriptsFile;

        /// <summary>
        /// Any exception while reading or parsing is swallowed, so a corrupt file looks the same as
        /// having no saved scripts.
        /// </summary>
        public List<ScriptItem> Load()
        {
            try
            {
                if (!File.Exists(_path)) return new List<ScriptItem>();
                string json = File.ReadAllText(_path);
                return JsonConvert.DeserializeObject<List<ScriptItem>>(json) ?? new List<ScriptItem>();
            }
            catch
            {
                return new List<ScriptItem>();
            }
        }

        public void SaveAll(IEnumerable<ScriptItem> items)
        {
            Directory.CreateDirectory(_dir);
            string json = JsonConvert.SerializeObject(items, Formatting.Indented);
            // The whole JSON goes to a sibling ".tmp" file first, so if serialization or that
            // write throws, the existing scripts file has not been touched yet.
            string tmp = _path + ".tmp";
            File.WriteAllText(tmp, json);
            // File.Move throws when the destination exists, so the old file is deleted just before
            // the rename.
            if (File.Exists(_path)) File.Delete(_path);
            File.Move(tmp, _path);
        }

        // ---- フォルダ（空でも残る）。スクリプトが 1 本も無いフォルダは
        //      スクリプト側からは復元できないので、名簿を別に持つ。

        public List<string> LoadFolders()
        {
            try
            {
                if (!File.Exists(AppPaths.FoldersFile)) return new List<string>();
                return JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(AppPaths.FoldersFile))
                       ?? new List<string>();
            }
            catch
            {
                return new List<string>();
            }
        }

        public void SaveFolders(IEnumerable<string> folders)
        {
            try
            {
                Directory.CreateDirectory(_dir);
                File.WriteAllText(AppPaths.FoldersFile, JsonConvert.SerializeObject(folders, Formatting.Indented));
            }
            catch { }
        }
    }
}
