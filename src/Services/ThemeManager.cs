/*
 * Holds the app-wide dark or light color theme as a singleton. The constructor reads the saved
 * choice from the shared settings file, Apply swaps the matching color dictionary into the
 * application resources, and SetTheme saves, applies and then notifies bound views. The
 * constructor does not run Apply, so startup code has to call it once the Application exists.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using Newtonsoft.Json;

namespace InsightPy.Services
{
    public sealed class ThemeManager : INotifyPropertyChanged
    {
        public static ThemeManager Instance { get; } = new ThemeManager();

        public const string Dark = "Dark";
        public const string Light = "Light";

        /// <summary>
        /// The dictionary this class merged last, kept so that Apply removes exactly that one
        /// instead of stacking themes.
        /// </summary>
        private ResourceDictionary _current;

        private string _theme = Dark;
        public string Theme => _theme;

        public bool IsDark => _theme == Dark;

        private ThemeManager()
        {
            _theme = LoadTheme();
        }

        public void Apply()
        {
            var dict = new ResourceDictionary
            {
                Source = new System.Uri(
                    "pack://application:,,,/InsightPy;component/Themes/Colors." + _theme + ".xaml")
            };
            var app = Application.Current;
            // Without a running Application nothing changes, and _current keeps its previous
            // value.
            if (app == null) return;
            if (_current != null) app.Resources.MergedDictionaries.Remove(_current);
            // Inserted at index 0, so dictionaries merged after it keep precedence over the
            // theme's keys.
            app.Resources.MergedDictionaries.Insert(0, dict);
            _current = dict;
        }

        public void Toggle()
        {
            SetTheme(IsDark ? Light : Dark);
        }

        public void SetTheme(string theme)
        {
            // Unknown names and the current theme are ignored, with no save, reload or
            // notification.
            if (theme != Dark && theme != Light) return;
            if (_theme == theme) return;
            _theme = theme;
            SaveTheme(theme);
            Apply();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Theme)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDark)));
        }

        private static string LoadTheme()
        {
            try
            {
                if (File.Exists(AppPaths.SettingsFile))
                {
                    var s = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(AppPaths.SettingsFile));
                    // A missing file, a read or parse error, or any value other than the two
                    // constants falls back to Dark.
                    if (s?.Theme == Dark || s?.Theme == Light) return s.Theme;
                }
            }
            catch
            {
            }
            return Dark;
        }

        private static void SaveTheme(string theme)
        {
            try
            {
                AppPaths.EnsureDir(AppPaths.DataDir);
                // Existing settings are read and only Theme is changed. If reading or parsing
                // throws, the catch skips the write entirely.
                Settings s = File.Exists(AppPaths.SettingsFile)
                    ? JsonConvert.DeserializeObject<Settings>(File.ReadAllText(AppPaths.SettingsFile)) ?? new Settings()
                    : new Settings();
                s.Theme = theme;
                File.WriteAllText(AppPaths.SettingsFile, JsonConvert.SerializeObject(s, Formatting.Indented));
            }
            catch
            {
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private sealed class Settings
        {
            // The language in force, so a first theme save does not switch it.
            public string Language { get; set; } = Loc.Instance.Language;
            public string Theme { get; set; } = Dark;
            // Other settings in the shared file, written back unchanged.
            [JsonExtensionData] public IDictionary<string, Newtonsoft.Json.Linq.JToken>? Other { get; set; }
        }
    }
}
