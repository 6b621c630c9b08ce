/*
 * Lists the Python example scripts shipped under assets/examples next to the app and reads their
 * text. Neither method throws: a listing failure gives an empty list, and a read failure gives a
 * one-line Python comment holding the localized error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace InsightPy.Services;

public sealed class PresetService
{
    private static string ExamplesDir => Path.Combine(AppContext.BaseDirectory, "assets", "examples");

    public IReadOnlyList<PresetItem> GetPresets()
    {
        try
        {
            if (!Directory.Exists(ExamplesDir)) return Array.Empty<PresetItem>();
            // Files are ordered by file name with ordinal comparison, so "B.py" sorts before
            // "a.py"; the display name drops the ".py" extension.
            return Directory.GetFiles(ExamplesDir, "*.py")
                .OrderBy(p => Path.GetFileName(p), StringComparer.Ordinal)
                .Select(p => new PresetItem(Path.GetFileNameWithoutExtension(p), p))
                .ToList();
        }
        catch
        {
            return Array.Empty<PresetItem>();
        }
    }

    public string ReadCode(string path)
    {
        try { return File.ReadAllText(path); }
        catch (Exception ex) { return "# " + Loc.Instance.Format("Preset.ReadFailed", ex.Message); }
    }
}

/// <summary>表示プリセット項目です · Represents preset item.</summary>
public sealed record PresetItem(string Name, string Path);
