/*
 * Runs user Python code in a child interpreter and streams its output line by line to a callback,
 * flagging stderr lines with true. The code, or a set of project files, is first written to a
 * fresh temp folder. A project run goes through a short -c bootstrap that puts that folder on
 * sys.path and runs the entry file as __main__; stderr then loses the bootstrap's own traceback
 * lines and the temp folder prefix. The temp folder is removed after a failed write, a failed
 * start and every finished, timed-out or canceled run, and the result carries the exit code plus
 * timeout and cancel flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace InsightPy.Services;

/// <summary>
/// 子プロセスで Python を実行します。
/// </summary>
public sealed class PythonRuntimeService
{
    private static string BundledInterpreterPath => Path.Combine(AppContext.BaseDirectory, "python", "python.exe");
    public bool IsBundledRuntimeAvailable => File.Exists(BundledInterpreterPath);

    public string ResolveInterpreterPath()
    {
        // Without the bundled interpreter the bare name "python" is used, which Process.Start
        // resolves through PATH because shell execution is off.
        if (!IsBundledRuntimeAvailable) return "python"; return BundledInterpreterPath;
    }

    public async Task<PythonExecutionResult> RunAsync(string code, Action<string, bool> onOutput,
        int timeoutSeconds, CancellationToken cancellationToken,
        IReadOnlyList<ProjectFile>? projectFiles = null, string? entryFileName = null)
    {
        // Each run gets its own folder, for example %TEMP%\InsightPy\run_ followed by 32 hex
        // digits, so runs never share files.
        string runDir = AppPaths.EnsureDir(Path.Combine(Path.GetTempPath(), "InsightPy", $"run_{Guid.NewGuid():N}"));
        // Files are written as UTF-8 without a byte order mark.
        var enc = new UTF8Encoding(false);
        string scriptPath;
        // A failed or canceled write removes the run folder again before the error goes on.
        try
        {
            // Project mode needs a non-null, non-empty file list and a non-empty entry name;
            // anything less falls back to running code as a single script.
            if (projectFiles != null && projectFiles.Count > 0 && !string.IsNullOrEmpty(entryFileName))
            {
                foreach (var pf in projectFiles)
                {
                    // Forward slashes become the platform separator, so "utils/calc.py" lands in a
                    // utils subfolder, which is created first.
                    var rel = pf.FileName.Replace('/', Path.DirectorySeparatorChar); var dest = Path.Combine(runDir, rel);
                    var parent = Path.GetDirectoryName(dest); if (!string.IsNullOrEmpty(parent)) Directory.CreateDirectory(parent);
                    await File.WriteAllTextAsync(dest, pf.Content, enc, cancellationToken).ConfigureAwait(false);
                }
                scriptPath = Path.Combine(runDir, entryFileName.Replace('/', Path.DirectorySeparatorChar));
                // If no project file has the entry name, the editor code is written under that
                // name; if one does, that file's content is run and code is ignored.
                if (!File.Exists(scriptPath))
                    await File.WriteAllTextAsync(scriptPath, code, enc, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                scriptPath = Path.Combine(runDir, $"insightpy_{Guid.NewGuid():N}.py");
                await File.WriteAllTextAsync(scriptPath, code, enc, cancellationToken).ConfigureAwait(false);
            }
        }
        catch
        {
            TryDeleteDir(runDir);
            throw;
        }
        // Recomputes the project condition used for the file layout, so arguments and stderr
        // filtering follow the same mode.
        bool isProject = projectFiles != null && projectFiles.Count > 0 && !string.IsNullOrEmpty(entryFileName);

        var startInfo = new ProcessStartInfo
        {
            FileName = ResolveInterpreterPath(),
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,
            WorkingDirectory = AppPaths.EnsureDir(AppPaths.Workspace)
        };
        startInfo.ArgumentList.Add("-u");            // 標準出力を即時に流す（対話的に見せるため）
        // Puts Python in UTF-8 mode, alongside the environment variables below.
        startInfo.ArgumentList.Add("-X"); startInfo.ArgumentList.Add("utf8");
        if (isProject) { startInfo.ArgumentList.Add("-c"); startInfo.ArgumentList.Add(BootstrapCode); }
        else { startInfo.ArgumentList.Add(scriptPath); }
        // 子プロセスでも UTF-8 のまま読み書きさせる（文字化け防止）
        startInfo.EnvironmentVariables["PYTHONIOENCODING"] = "utf-8";
        startInfo.EnvironmentVariables["PYTHONUTF8"] = "1";
        // Asset variables are applied last, so an asset entry with the same key overrides the
        // UTF-8 settings above.
        foreach (var asset in AssetsStore.GetEnvironment())
            startInfo.EnvironmentVariables[asset.Key] = asset.Value;
        if (isProject)
        {
            // The bootstrap reads these two variables to find the folder and the entry file.
            startInfo.EnvironmentVariables["INSIGHTPY_BOOTSTRAP_DIR"] = runDir;
            startInfo.EnvironmentVariables["INSIGHTPY_BOOTSTRAP_ENTRY"] = entryFileName!;
        }

        using var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
        // Continuations run asynchronously so the awaiting code does not resume on the thread that
        // raises Exited.
        var exitTcs = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);

        process.OutputDataReceived += (_, ev) =>
        {
            // A null line marks the end of the stream and is not forwarded.
            if (ev.Data != null) onOutput(ev.Data, false);
        };
        process.ErrorDataReceived += (_, ev) =>
        {
            if (ev.Data == null) return;
            if (isProject)
            {
                // Bootstrap frames are dropped, and other lines lose the temp path, so a traceback
                // shows "main.py" instead of the full run folder path.
                if (IsBootstrapFrame(ev.Data)) return;
                onOutput(StripRunDir(ev.Data, runDir), true);
            }
            else onOutput(ev.Data, true);
        };
        // Exited is raised only because EnableRaisingEvents is set on the process.
        process.Exited += (_, _) => exitTcs.TrySetResult(process.ExitCode);

        try
        {
            // When this fails, for example when no python is found on PATH, the temp folder is
            // removed, two localized messages go to the callback as errors, and the exit code is
            // -1.
            process.Start();
        }
        catch (Exception ex)
        {
            TryDeleteDir(runDir);
            onOutput("[InsightPy] " + Loc.Instance.Format("Run.StartFailed", ex.Message), true);
            onOutput("[InsightPy] " + Loc.Instance.Get("Run.StartFailedHint"), true);
            return new PythonExecutionResult(-1, TimedOut: false, Canceled: false);
        }

        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        // A timeout of zero or less means no limit; a source that never cancels keeps the linked
        // token the same in both cases.
        using var timeoutCts = timeoutSeconds > 0
            ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds))
            : new CancellationTokenSource();
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);

        bool timedOut = false;
        bool canceled = false;
        try
        {
            await exitTcs.Task.WaitAsync(linkedCts.Token).ConfigureAwait(false);
            // Exited can fire before the last output lines are delivered; this waits for both streams.
            await process.WaitForExitAsync(linkedCts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // The flags are read from their own sources, so both can be true when a timeout and a
            // user cancel both fired.
            timedOut = timeoutCts.IsCancellationRequested;
            canceled = cancellationToken.IsCancellationRequested;
            // The whole tree is killed so processes started by the script also end.
            KillProcessTree(process);
            // プロセスの終了通知を少し待つ
            await Task.WhenAny(exitTcs.Task, Task.Delay(500, CancellationToken.None)).ConfigureAwait(false);
        }
        finally
        {
            // Runs on every path, including after a kill; a deletion error is swallowed.
            TryDeleteDir(runDir);
        }

        // -1 when no exit was reported, such as when the process had not ended within the 500 ms
        // wait after the kill.
        int exitCode = exitTcs.Task.IsCompletedSuccessfully ? exitTcs.Task.Result : -1;
        return new PythonExecutionResult(exitCode, timedOut, canceled);
    }

    private static void KillProcessTree(Process process)
    {
        try
        {
            // Errors are swallowed because the process can exit between the check and the kill.
            if (!process.HasExited) process.Kill(entireProcessTree: true);
        } catch { }
    }

    // --- 複数ファイルのプロジェクト実行用 ------------------------------------

    /// <summary>実行ランナー（ブートストラップ）のコードです。</summary>
    private const string BootstrapCode =
        "import sys,os,runpy;d=os.environ['INSIGHTPY_BOOTSTRAP_DIR'];sys.path.insert(0,d);" +
        "runpy.run_path(os.path.join(d,os.environ['INSIGHTPY_BOOTSTRAP_ENTRY']),run_name='__main__')";

    /// <summary>起動用の内部フレームなど、利用者に見せない行かを返します。</summary>
    private static bool IsBootstrapFrame(string line)
        => line.Contains("<frozen runpy>", StringComparison.Ordinal)
           || line.Contains("File \"<string>\"", StringComparison.Ordinal);

    /// <summary>トレースバック中の一時フォルダのパスを除き、見通しを良くします。</summary>
    private static string StripRunDir(string line, string runDir)
    {
        // Lines without the folder path are returned unchanged.
        if (!line.Contains(runDir, StringComparison.OrdinalIgnoreCase)) return line;
        // The form with the trailing separator is removed first, so "run_x\main.py" becomes
        // "main.py" rather than "\main.py"; case is ignored because Windows paths may differ in
        // letter case.
        return line.Replace(runDir + Path.DirectorySeparatorChar, "", StringComparison.OrdinalIgnoreCase)
                   .Replace(runDir, "", StringComparison.OrdinalIgnoreCase);
    }

    private static void TryDeleteDir(string path)
    {
        try { if (Directory.Exists(path)) Directory.Delete(path, recursive: true); } catch { }
    }
}

/// <summary>プロジェクトの 1 ファイルです。FileName は相対パス（例: "utils/calc.py"）。</summary>
public sealed record ProjectFile(string FileName, string Content);

/// <summary>
/// Outcome of one run: ExitCode is -1 when the process could not start or no exit code was
/// received.
/// </summary>
public sealed record PythonExecutionResult(int ExitCode, bool TimedOut, bool Canceled);
