using System.Diagnostics;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace InsightPy.Services;

/// <summary>Traces a Python program line-by-line: a Python tracing script runs the user code and records, for each
/// executed line, the function, the locals snapshot and the printed output. Powers visualization mode.</summary>
public sealed class PythonTraceService
{
    private readonly PythonRuntimeService _python = new();

    /// <summary>Runs <paramref name="code"/> under the tracer and returns its trace, or null on failure / timeout /
    /// cancellation.</summary>
    public async Task<TraceResult?> RunTraceAsync(string code, int timeoutSeconds, CancellationToken ct)
    {
        var dir = AppPaths.EnsureDir(Path.Combine(Path.GetTempPath(), "InsightPy"));
        var id = Guid.NewGuid().ToString("N");
        var userFile = Path.Combine(dir, $"viz_{id}.py");
        var traceFile = Path.Combine(dir, $"viz_{id}_trace.py");
        await File.WriteAllTextAsync(userFile, code, new UTF8Encoding(false), ct).ConfigureAwait(false);
        File.WriteAllText(traceFile, BuildTracer(userFile), new UTF8Encoding(false));

        var psi = new ProcessStartInfo
        {
            FileName = _python.ResolveInterpreterPath(),
            Arguments = $"-X utf8 \"{traceFile}\"",
            RedirectStandardOutput = true, RedirectStandardError = true,
            UseShellExecute = false, CreateNoWindow = true,
            StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8,
            WorkingDirectory = AppPaths.EnsureDir(AppPaths.Workspace),
        };
        psi.EnvironmentVariables["PYTHONIOENCODING"] = "utf-8";
        psi.EnvironmentVariables["PYTHONUTF8"] = "1";

        using var process = new Process { StartInfo = psi };
        try { process.Start(); }
        catch { TryDelete(userFile); TryDelete(traceFile); return null; }

        // Stdout is read while waiting so a large trace cannot fill the pipe and block the process
        // before it exits; stderr, which the trace does not use, is drained for the same reason.
        var stdoutTask = process.StandardOutput.ReadToEndAsync(ct);
        _ = process.StandardError.ReadToEndAsync();
        // A timeout of zero or less never fires; only the caller's token can stop the run.
        using var timeoutCts = timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)) : new CancellationTokenSource();
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);
        try { await process.WaitForExitAsync(linked.Token).ConfigureAwait(false); }
        catch (OperationCanceledException)
        {
            try { if (!process.HasExited) process.Kill(entireProcessTree: true); } catch { }
            TryDelete(userFile);
            TryDelete(traceFile);
            return null;
        }
        var stdout = await stdoutTask.ConfigureAwait(false);
        TryDelete(userFile);
        TryDelete(traceFile);
        // Output that is not valid JSON, such as from a crash before the final print, yields null.
        try { return JsonConvert.DeserializeObject<TraceResult>(stdout); }
        catch { return null; }
    }

    /// <summary>The tracer harness. {userFile} is the literal path of the saved user script; sys.settrace records a
    /// step at each 'line' event that belongs to that file (frames in other modules — imports — are skipped). The
    /// user's stdout is captured and returned in the JSON. Recording is capped to bound huge/looping traces.</summary>
    private static string BuildTracer(string userFile)
    {
        // The path is embedded in a double-quoted Python literal, so backslashes are doubled first
        // and quotes escaped after; reversing the order would double the quote escapes'
        // backslashes.
        var p = userFile.Replace("\\", "\\\\").Replace("\"", "\\\"");
        var sb = new StringBuilder();
        sb.Append("import sys, json, io, types\n");
        sb.Append($"USERFILE = \"{p}\"\n");
        sb.Append("MAX_STEPS = 2000\n");
        sb.Append("steps = []\n");
        sb.Append("def rep(v):\n");
        sb.Append("    try:\n        s = repr(v)\n    except Exception:\n        s = '<?>'\n");
        // Each value is cut to 200 characters plus an ellipsis, so a 500-character repr is stored
        // as 201 characters.
        sb.Append("    return s if len(s) <= 200 else s[:200] + '…'\n");
        sb.Append("def snapshot(frame):\n");
        sb.Append("    d = {}\n");
        sb.Append("    for k, v in list(frame.f_locals.items()):\n");
        sb.Append("        if k.startswith('__'):\n            continue\n");
        // Modules, functions, builtins and classes are left out so imports and definitions do not
        // clutter each snapshot.
        sb.Append("        if isinstance(v, (types.ModuleType, types.FunctionType, types.BuiltinFunctionType, type)):\n            continue\n");
        sb.Append("        d[k] = rep(v)\n");
        sb.Append("    return d\n");
        sb.Append("def tracer(frame, event, arg):\n");
        // Returning the tracer for foreign frames keeps tracing alive so calls back into user code
        // from other modules are still recorded.
        sb.Append("    if frame.f_code.co_filename != USERFILE:\n        return tracer\n");
        // Past MAX_STEPS the script keeps running but no more steps are kept, so a 2000-step trace
        // may be truncated rather than complete.
        sb.Append("    if event == 'line' and len(steps) < MAX_STEPS:\n");
        sb.Append("        steps.append({'line': frame.f_lineno, 'func': frame.f_code.co_name, 'locals': snapshot(frame)})\n");
        sb.Append("    return tracer\n");
        sb.Append("buf = io.StringIO()\n_old = sys.stdout\nsys.stdout = buf\nerr = None\n");
        sb.Append("try:\n");
        sb.Append("    src = open(USERFILE, encoding='utf-8').read()\n");
        sb.Append("    code = compile(src, USERFILE, 'exec')\n");
        // Tracing starts after compile, so a syntax error is reported in 'error' with no steps.
        sb.Append("    sys.settrace(tracer)\n");
        sb.Append("    exec(code, {'__name__': '__main__', '__file__': USERFILE})\n");
        // Exit ends the program early; only a code other than 0 or None counts as an error.
        sb.Append("except SystemExit as e:\n");
        sb.Append("    err = None if e.code in (None, 0) else f'SystemExit: {e.code}'\n");
        sb.Append("except Exception as e:\n");
        sb.Append("    err = f'{type(e).__name__}: {e}'\n");
        sb.Append("finally:\n");
        sb.Append("    sys.settrace(None)\n    sys.stdout = _old\n");
        // The JSON is printed after stdout is restored, so it is the only thing on the real stdout
        // and user prints appear only in 'output'.
        sb.Append("print(json.dumps({'steps': steps, 'output': buf.getvalue(), 'error': err}, ensure_ascii=False))\n");
        return sb.ToString();
    }

    private static void TryDelete(string path) { try { if (File.Exists(path)) File.Delete(path); } catch { } }
}
