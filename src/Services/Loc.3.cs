namespace InsightPy.Services;

/// <summary>
/// 表示文言を管理するサービスです。 · Manages the UI text.
/// </summary>
public sealed partial class Loc : System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// Defaults used when no language or theme has been saved: Japanese text and the dark theme.
    /// </summary>
    private sealed class AppSettings { public string Language { get; set; } = "JA"; public string Theme { get; set; } = "Dark";
        // Other settings in the shared file, written back unchanged.
        [Newtonsoft.Json.JsonExtensionData] public IDictionary<string, Newtonsoft.Json.Linq.JToken>? Other { get; set; } }
}
