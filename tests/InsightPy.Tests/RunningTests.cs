/*
 * Runs Python code through PythonRuntimeService, checks code with CodeAnalysisService and records
 * step traces with PythonTraceService. The Run helper collects each reported line with its stderr
 * flag and returns the lines with the result. The tests then check output order, exit codes,
 * timeout against cancel, project imports, asset variables and a missing interpreter. They also
 * check code-check findings and their sort order, and traced steps with locals, output and the
 * final error.
 */
using InsightPy.Services;
using Xunit;

namespace InsightPy.Tests;

/// <summary>Running scripts (PythonRuntimeService), checking code and the step trace.</summary>
public class RunningTests
{
    private readonly PythonRuntimeService _python = new();

    /// <summary>
    /// Passes the timeout straight through: TimeoutKillsTheRun uses 1 against a 30-second sleep.
    /// The callback adds each (line, isError) pair under a lock on the list, so the list is read
    /// only after RunAsync has finished.
    /// </summary>
    private async Task<(PythonExecutionResult Result, List<(string Line, bool IsError)> Lines)> Run(
        string code, int timeout = 30, CancellationToken ct = default,
        IReadOnlyList<ProjectFile>? files = null, string? entry = null)
    {
        var lines = new List<(string, bool)>();
        var result = await _python.RunAsync(code, (l, e) => { lock (lines) lines.Add((l, e)); }, timeout, ct, files, entry);
        return (result, lines);
    }

    [Fact]
    public async Task RunsScriptAndReportsOutputAndExitCode()
    {
        var (result, lines) = await Run("print('hello')\nprint(1 + 2)");
        Assert.Equal(0, result.ExitCode);
        Assert.False(result.TimedOut || result.Canceled);
        // Lines arrive in order and without a trailing newline, so print(1 + 2) gives "3" marked
        // as stdout.
        Assert.Equal(new[] { ("hello", false), ("3", false) }, lines);
    }

    [Fact]
    public async Task ErrorExitReportsTracebackOnStderr()
    {
        var (result, lines) = await Run("print('before')\nraise ValueError('bad value')");
        // An uncaught exception ends with exit code 1, and the last traceback line reaches the
        // callback on stderr as "ValueError: bad value".
        Assert.Equal(1, result.ExitCode);
        Assert.Contains(("before", false), lines);
        Assert.Contains(lines, l => l.IsError && l.Line == "ValueError: bad value");
    }

    [Fact]
    public async Task TimeoutKillsTheRun()
    {
        // A 1-second limit against a 30-second sleep must end the run as TimedOut, not as
        // Canceled.
        var (result, _) = await Run("import time\ntime.sleep(30)", timeout: 1);
        Assert.True(result.TimedOut);
        Assert.False(result.Canceled);
    }

    [Fact]
    public async Task CancelStopsTheRun()
    {
        // The token fires after 500 ms while the timeout is 30, so cancellation comes first and
        // TimedOut stays false.
        using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(500));
        var (result, _) = await Run("import time\ntime.sleep(30)", ct: cts.Token);
        Assert.True(result.Canceled);
        Assert.False(result.TimedOut);
    }

    [Fact]
    public async Task ProjectEntryImportsSiblingAndTracebacksHideRunFolder()
    {
        var files = new[]
        {
            new ProjectFile("main.py", "from lib.calc import double\nprint(double(21))\nimport lib.calc as c\nc.fail()"),
            new ProjectFile("lib/calc.py", "def double(x):\n    return x * 2\n\ndef fail():\n    raise RuntimeError('boom')"),
            new ProjectFile("lib/__init__.py", ""),
        };
        // With files and an entry given, the code argument is not what runs: main.py is.
        var (result, lines) = await Run("ignored", files: files, entry: "main.py");
        Assert.Equal(1, result.ExitCode);
        Assert.Contains(("42", false), lines);
        var errors = lines.Where(l => l.IsError).Select(l => l.Line).ToList();
        Assert.Contains(errors, l => l.Contains("File \"main.py\", line 4"));
        // Traceback paths are shown relative to the project, joined with the platform separator,
        // and no frame may mention a run_ folder, <frozen runpy> or <string>.
        Assert.Contains(errors, l => l.Contains("File \"lib" + Path.DirectorySeparatorChar + "calc.py\", line 5"));
        Assert.DoesNotContain(errors, l => l.Contains("run_") || l.Contains("<frozen runpy>") || l.Contains("<string>"));
        Assert.Equal("RuntimeError: boom", errors[^1]);
    }

    [Fact]
    public async Task AssetsReachTheScriptAsVariables()
    {
        // The asset name "run token" becomes INSIGHTPY_RUN_TOKEN in the script's environment, and
        // finally removes it so later tests see no such asset.
        AssetsStore.Set("run token", "abc123", secret: false);
        try
        {
            var (_, lines) = await Run("import os\nprint(os.environ['INSIGHTPY_RUN_TOKEN'])");
            Assert.Equal(new[] { ("abc123", false) }, lines);
        }
        finally { AssetsStore.Remove("run token"); }
    }

    [Fact]
    public async Task MissingInterpreterIsReportedNotThrown()
    {
        var path = Environment.GetEnvironmentVariable("PATH");
        // An empty PATH leaves no python to find, and the service must then return exit -1 with
        // only error lines, the first tagged [InsightPy], instead of throwing; finally restores
        // PATH.
        Environment.SetEnvironmentVariable("PATH", "");
        try
        {
            var (result, lines) = await Run("print(1)");
            Assert.Equal(-1, result.ExitCode);
            Assert.All(lines, l => Assert.True(l.IsError));
            Assert.StartsWith("[InsightPy]", lines[0].Line);
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
    }

    // ---- code check ----

    [Fact]
    public async Task CheckReportsSyntaxErrorWithItsLine()
    {
        var r = await new CodeAnalysisService().AnalyzeAsync("x = 1\nif x > 0\n    print(x)\n", 30, default);
        Assert.NotNull(r);
        Assert.False(r!.Ok);
        var f = Assert.Single(r.Findings);
        Assert.Equal("error", f.Severity);
        Assert.Equal(2, f.Line);
        Assert.Contains(":", f.Hint);
    }

    [Fact]
    public async Task CheckReportsUndefinedNameOnceAndSortsBySeverity()
    {
        var r = await new CodeAnalysisService().AnalyzeAsync("y = None\nif y == None:\n    print(totl)\nprint(totl)\n", 30, default);
        Assert.NotNull(r);
        Assert.False(r!.Ok);
        Assert.Equal(new[] { "warning", "info" }, r.Findings.Select(f => f.Severity));
        Assert.Contains("totl", r.Findings[0].Title);
        Assert.Equal(7, r.Findings[0].Col);
        Assert.Equal(2, r.Findings[1].Line);
    }

    [Fact]
    public async Task CheckPassesCleanCode()
    {
        // A defined function and a valid call leave Ok true with no findings at all, not even info
        // ones.
        var r = await new CodeAnalysisService().AnalyzeAsync("def add(a, b):\n    return a + b\n\nprint(add(1, 2))\n", 30, default);
        Assert.NotNull(r);
        Assert.True(r!.Ok);
        Assert.Empty(r.Findings);
    }

    // ---- step trace ----

    [Fact]
    public async Task TraceRecordsStepsWithLocalsAndOutput()
    {
        // Each step holds its line and the locals as strings: by step 2 a is "2", by step 3 b is
        // "6" (2 * 3), and the output is "8\n" from 2 + 6.
        var t = await new PythonTraceService().RunTraceAsync("a = 2\nb = a * 3\nprint(a + b)\n", 30, default);
        Assert.NotNull(t);
        Assert.Equal(new[] { 1, 2, 3 }, t!.Steps.Select(s => s.Line));
        Assert.Equal("<module>", t.Steps[0].Func);
        Assert.Equal("2", t.Steps[1].Locals["a"]);
        Assert.Equal("6", t.Steps[2].Locals["b"]);
        Assert.Equal("8\n", t.Output);
        Assert.Null(t.Error);
    }

    [Fact]
    public async Task TraceFollowsCallsAndCapturesTheError()
    {
        // f(0) evaluates 10 / 0 inside f, so one step is in f with n "0", and Error holds the
        // exception's last line.
        var t = await new PythonTraceService().RunTraceAsync("def f(n):\n    return 10 / n\nprint('x')\nf(0)\n", 30, default);
        Assert.NotNull(t);
        Assert.Contains(t!.Steps, s => s.Func == "f" && s.Locals["n"] == "0");
        Assert.Equal("x\n", t.Output);
        Assert.Equal("ZeroDivisionError: division by zero", t.Error);

        // Much text on stderr does not stall the run, and exit keeps the trace with its code.
        t = await new PythonTraceService().RunTraceAsync("import sys\nsys.stderr.write('w' * 200000)\nprint('x')\nsys.exit(3)\n", 30, default);
        Assert.NotNull(t);
        // All four lines are recorded as steps even though sys.exit(3) ends the script, and the
        // exit is reported through Error as "SystemExit: 3".
        Assert.Equal(new[] { 1, 2, 3, 4 }, t!.Steps.Select(s => s.Line));
        Assert.Equal(("x\n", "SystemExit: 3"), (t.Output, t.Error));
    }
}
