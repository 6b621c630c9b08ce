namespace InsightPy.Models;

/// <summary>The state of the most recent run.</summary>
public sealed record RunStatus(bool Ran, string When, int? ExitCode);
