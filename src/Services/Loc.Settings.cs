namespace InsightPy.Services;

/// <summary>
/// 表示文言を管理するサービスです。 · Manages the UI text.
/// </summary>
public sealed partial class Loc : System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// Defaults used when no language or theme has been saved: Japanese text and the dark theme.
    /// Other settings in the shared file are held in Other and written back unchanged.
    /// </summary>
    private sealed class AppSettings { public string Language { get; set; } = "JA"; public string Theme { get; set; } = "Dark"; [Newtonsoft.Json.JsonExtensionData] public IDictionary<string, Newtonsoft.Json.Linq.JToken>? Other { get; set; } }
}
