/*
 * Plain data for one analysis run: AnalysisResult carries an Ok flag and a list of AnalysisFinding
 * entries, each with a line and column position, severity, title and hint.
 */
using System.Collections.Generic;

namespace InsightPy.Services;

/// <summary>解析の所見 1 件。</summary>
public sealed class AnalysisFinding
{
    public int Line { get; set; }

    public int Col { get; set; }

    /// <summary>重大度。</summary>
    public string Severity { get; set; } = "info";

    public string Title { get; set; } = "";

    public string Hint { get; set; } = "";
}

/// <summary>解析の結果 1 回分。</summary>
public sealed class AnalysisResult
{
    public List<AnalysisFinding> Findings { get; set; } = new();

    public bool Ok { get; set; }
}
