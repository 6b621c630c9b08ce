/*
 * Data records for runs and schedules. JobStepResult records one step, JobRun aggregates steps
 * with counts and timing into one run record, and ScheduleItem holds one registered schedule's
 * timing, notification, runtime cap and job link. AllOk and IsJob are the only computed members.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace InsightPy.Models;

/// <summary>
/// スケジュール実行のひとつの実行結果（ステップ単位、ジョブも1ステップ）。
/// </summary>
public sealed class JobStepResult
{
    /// <summary>スクリプト名（スキップ時は「name（スキップ）」）。</summary>
    public string Name { get; set; } = "";
    public int ExitCode { get; set; }
    public long DurationMs { get; set; }
    /// <summary>
    /// Defaults to 1, so a step with no retries reports one attempt.
    /// </summary>
    public int Attempts { get; set; } = 1;
    public bool Ok { get; set; }
    public bool TimedOut { get; set; }
}

/// <summary>
/// スケジュール実行（またはジョブ）の１回分の実行記録。実行終了時に
/// 実行履歴ファイル（logs/runs.jsonl）へ1行で追記され、アプリ内の
/// 「実行履歴」ビューで一覧化されます。手動実行・無人実行の両方を記録。
/// </summary>
public sealed class JobRun
{
    /// <summary>ジョブID（単体スクリプトの実行は空）。</summary>
    public string JobId { get; set; } = "";
    /// <summary>表示名（ジョブ名／スクリプト名）。</summary>
    public string JobName { get; set; } = "";
    /// <summary>実行種別: "manual"（手動）／"scheduled"（スケジュール・無人）。</summary>
    public string Trigger { get; set; } = "manual";
    public DateTime StartedAt { get; set; }
    public DateTime FinishedAt { get; set; }
    /// <summary>結果: "Completed" / "Stopped"。</summary>
    public string Result { get; set; } = "";
    /// <summary>完了したステップ数（ジョブの進捗判定に使用）。</summary>
    public int OkCount { get; set; }
    /// <summary>対象ステップ数。</summary>
    public int Total { get; set; }
    /// <summary>全体所要時間（ミリ秒）。</summary>
    public long DurationMs { get; set; }
    /// <summary>
    /// AllOk does not read these step results; it relies on OkCount, Total and Result alone. With
    /// Total 3, OkCount 3 and Result "Completed" it is true, and Total 0 gives false even for a
    /// completed run.
    /// </summary>
    public List<JobStepResult> Steps { get; set; } = new();
    /// <summary>全ステップ成功かつ正常終了したか。</summary>
    public bool AllOk => Total > 0 && OkCount == Total && Result == "Completed";
}

/// <summary>
/// Defaults describe an enabled daily run at 09:00 with no notification, an empty TaskName and
/// ScriptName, and the runtime cap taken from SchedulerService.
/// </summary>
public sealed class ScheduleItem
{
    public string TaskName { get; set; } = "";
    public string ScriptName { get; set; } = "";
    // "Once" / "DAILY" / "WEEKLY" / "MONTHLY" / "HOURLY" / "MINUTE" / "ONSTART"
    public string Frequency { get; set; } = "DAILY";
    /// <summary>
    /// Time is kept as text; nothing in this class validates it, nor the ranges noted for
    /// MinuteInterval and MonthDay.
    /// </summary>
    public string Time { get; set; } = "09:00";        // HH:mm
    public string? Weekday { get; set; }                // MON..SUN（WEEKLY のみ）
    public int MinuteInterval { get; set; } = 30;       // MINUTE のみ（1〜1439）
    public int MonthDay { get; set; } = 1;              // MONTHLY のみ（1〜31）
    /// <summary>実行結果の通知: "none" / "mail" / "slack"。</summary>
    public string NotifyMode { get; set; } = "none";
    /// <summary>
    /// 仮想ファイルモード用のスケジュールファイルID。非空のとき、
    /// 無人実行は同梱の InsightScheduleRunner（&lt;dataDir&gt;/run-src/{FileId}.py）
    /// で実行されます。空＝従来のファイルモード（&lt;dataDir&gt;/jobs/{TaskName}.py）。
    /// </summary>
    public string FileId { get; set; } = "";
    /// <summary>
    /// Enabled and DisabledByGate are separate flags, so the gate flag can record why a schedule is
    /// off.
    /// </summary>
    public bool Enabled { get; set; } = true;
    /// <summary>
    /// 1回の実行の最大時間（分）。この時間を超えた実行はプロセスツリーごと強制終了し、
    /// 失敗として記録されます。業務では「30分以内」の遅延 SLA を守るために必須。
    /// 0 = 無制限（長時間処理をあえて許可する場合のみ）。
    /// </summary>
    public int MaxRuntimeMinutes { get; set; } = InsightPy.Services.SchedulerService.DefaultMaxRuntimeMinutes;

    /// <summary>ジョブID（ジョブ実行のタスクのみ非空）。</summary>
    public string? JobId { get; set; }
    /// <summary>ジョブのステップ数（一覧表示用。ファイル反映で更新）。</summary>
    public int StepCount { get; set; }
    /// <summary>
    /// A job task is recognized only by a non-null, non-empty JobId; ScriptName is not consulted,
    /// so an empty-string JobId counts as a plain script task.
    /// </summary>
    public bool IsJob => !string.IsNullOrEmpty(JobId);

    /// <summary>登録（最終反映）日時。実行ログ一覧で表示。</summary>
    public DateTime? CreatedAt { get; set; }

    /// <summary>監視対象フォルダ（FOLDERWATCH のみ）。</summary>
    public string? WatchDir { get; set; }
    /// <summary>対象ファイルパターン（FOLDERWATCH のみ。例 *.csv）。</summary>
    public string? WatchPattern { get; set; }
    /// <summary>実行条件（有料機能制限）で無効化中。アプリ再起動で条件を満たしたら自動再有効化。</summary>
    public bool DisabledByGate { get; set; }
}
