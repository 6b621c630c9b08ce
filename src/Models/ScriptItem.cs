/*
 * Describes one saved script, its optional folder and its entry-point flag. It derives display
 * strings from these and builds a .py file name with invalid file-name characters replaced.
 */
using System;
using System.IO;
using InsightPy.Services;

namespace InsightPy.Models;

/// <summary>保存済みスクリプト（名前付きコードのスニペット）。Folder で分類できる。</summary>
public sealed class ScriptItem
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = InsightPy.Services.Loc.Instance.Get("Script.NewName");
    /// <summary>保存先フォルダ（ユーザが作成）。null／空＝未分類。名前から推定するのではなく明示的に保持する。</summary>
    public string? Folder { get; set; }
    public string Code { get; set; } = "";
    public DateTime UpdatedAt { get; set; } = DateTime.Now;
    /// <summary>プロジェクトの入口ファイル（実行対象。プロジェクト＝同フォルダの複数 .py）。</summary>
    public bool IsEntryPoint { get; set; }
    public string DisplayFolder => !string.IsNullOrWhiteSpace(Folder) ? Folder! : Loc.Instance.Get("Folder.Root");
    public string DisplayName => !string.IsNullOrWhiteSpace(Folder) ? $"{Folder}/{Name}" : Name;

    /// <summary>保存／スケジュールに使うファイル名（.py 付き）。表示名（Name）には .py を付けず、
    /// 「＋新規ファイル」で作るファイルも含めて拡張子を明示する。既に .py が付いていれば重ねない。</summary>
    public string FileName
    {
        get
        {
            var n = (Name ?? "").Trim();
            // Strip an existing .py case-insensitively so the extension is never doubled, e.g. "
            // Report.PY " trims to "Report.PY", becomes "Report", then "Report.py".
            if (n.EndsWith(".py", StringComparison.OrdinalIgnoreCase)) n = n[..^3];
            // Every invalid file-name character becomes '_', including a path separator, so a Name
            // such as "a/b" yields "a_b.py".
            foreach (var c in Path.GetInvalidFileNameChars()) n = n.Replace(c, '_');
            // Trailing dots are removed after replacement; a name that ends up empty, such as
            // "..." or blank, falls back to script.py.
            n = n.Trim().TrimEnd('.');
            return string.IsNullOrEmpty(n) ? "script.py" : n + ".py";
        }
    }
}
