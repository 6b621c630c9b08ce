/*
 * Holds one job definition: an ordered list of script names plus a failure policy (stop or
 * continue, retry count and interval). The initializers fill in an id, a localized name and a
 * creation time when a job is constructed.
 */
using System.Collections.Generic;

namespace InsightPy.Models;

/// <summary>
/// 複数のスクリプトを順次実行する「ジョブ」。１つのスケジュール登録で
/// 1ステップずつ順に実行し（例: 「データ取得 → 集計 → Excel 出力」）、途中で
/// 失敗したら止める／続行するを選べます（UiPath 等の RPAで行われる複数工程の
/// 自動実行を、スクリプト単位で束ねる実装）。
/// </summary>
public sealed class InsightJob
{
    /// <summary>
    /// The id is the first 8 hex characters of a new GUID ("N" format has no hyphens), so it is
    /// short but not guaranteed unique.
    /// </summary>
    public string Id { get; set; } = System.Guid.NewGuid().ToString("N")[..8];
    public string Name { get; set; } = InsightPy.Services.Loc.Instance.Get("Job.NewName");
    /// <summary>実行順のスクリプト名（ScriptItem.Name）。</summary>
    public List<string> ScriptNames { get; set; } = new();
    /// <summary>true=あるステップが失敗したらジョブを終了（既定）／false=失敗しても次へ続行。</summary>
    public bool StopOnError { get; set; } = true;
    /// <summary>ステップ失敗時の再試行回数（0=再試行しない）。</summary>
    public int RetryCount { get; set; }
    /// <summary>再試行間隔（秒）。</summary>
    public int RetryIntervalSec { get; set; } = 30;
    public System.DateTime CreatedAt { get; set; } = System.DateTime.Now;
}
