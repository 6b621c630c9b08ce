/*
 * Positional records hold one code snippet, whose optional text fields default to empty strings,
 * and a titled group of snippets.
 */
using System.Collections.Generic;

namespace InsightPy.Services
{
    public sealed record CodeSnippet(string Label,
                                     string Snippet,
                                     string Usage = "",
                                     string Keywords = "",
                                     string Example = "");

    /// <summary>
    /// Record equality compares Items by reference, so two groups with equal snippets in different
    /// lists are unequal.
    /// </summary>
    public sealed record SnippetGroup(string Title,
                                      IReadOnlyList<CodeSnippet> Items);
}
