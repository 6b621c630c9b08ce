/*
 * Data holders for a traced run: per-step line, function name and locals rendered as strings, plus
 * the collected output and an optional error, with public setters so Newtonsoft.Json can fill
 * them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace InsightPy.Services;

/// <summary>1 行分の変数の様子です。</summary>
public sealed class TraceStep
{
    public int Line { get; set; }
    public string Func { get; set; } = "";
    public Dictionary<string, string> Locals { get; set; } = new();
}

/// <summary>トレース実行の結果です。</summary>
public sealed class TraceResult
{
    public List<TraceStep> Steps { get; set; } = new();
    public string Output { get; set; } = "";
    public string? Error { get; set; }
}
