/*
 * Provides the app's Japanese and English UI strings from one shared object that views bind to by
 * key. A static table maps each key to per-language texts, and the indexer and Get pick the text
 * for the current language code. The code is read from the settings JSON when the object is first
 * built, or taken from the OS UI language if none is saved. SetLanguage writes the new code back
 * to that file and then raises change notifications, so bound views re-read every string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace InsightPy.Services
{
    /// <summary>
    /// Localization service: JA/EN. Call sites can bind with {Binding Loc[KEY]}.
    /// </summary>
    public sealed partial class Loc : INotifyPropertyChanged
    {
        public static readonly string[] SupportedLanguages = new[] { "JA", "EN" };

        /// <summary>
        /// Outer key is the string key, inner key is the language code "JA" or "EN"; a key may lack
        /// one language, which Get handles by falling back.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Strings = new()
        {
            [L.Nav_Editor]    = new() { ["JA"] = "エディタ",          ["EN"] = "Editor" },
            [L.Nav_Tasks]     = new() { ["JA"] = "自動実行",          ["EN"] = "Tasks" },
            [L.Nav_Llm]       = new() { ["JA"] = "生成AI",            ["EN"] = "LLM" },
            [L.Nav_Agent]     = new() { ["JA"] = "エージェント",        ["EN"] = "Agent" },
            [L.Nav_Settings]  = new() { ["JA"] = "設定",              ["EN"] = "Settings" },
            [L.Toggle_Lang]   = new() { ["JA"] = "English に切替",   ["EN"] = "Switch to 日本語" },

            // Titles / heads
            [L.Editor_Title]  = new() { ["JA"] = "エディタ",  ["EN"] = "Editor" },
            [L.Tasks_Title]   = new() { ["JA"] = "自動実行",  ["EN"] = "Tasks" },
            [L.Llm_Title]     = new() { ["JA"] = "生成AIプロンプト", ["EN"] = "LLM" },
            [L.Agent_Title]   = new() { ["JA"] = "AIエージェント", ["EN"] = "AI Agent" },
            [L.Settings_Title]= new() { ["JA"] = "設定",       ["EN"] = "Settings" },

            // Common buttons
            [L.Btn_Save]      = new() { ["JA"] = "保存",    ["EN"] = "Save" },
            [L.Btn_Reset]     = new() { ["JA"] = "リセット", ["EN"] = "Reset" },
            [L.Btn_Refresh]   = new() { ["JA"] = "更新",    ["EN"] = "Refresh" },
            [L.Btn_Cancel]    = new() { ["JA"] = "キャンセル", ["EN"] = "Cancel" },
            [L.Btn_Add]       = new() { ["JA"] = "追加",    ["EN"] = "Add" },
            [L.Btn_Edit]      = new() { ["JA"] = "編集",    ["EN"] = "Edit" },
            [L.Btn_Remove]    = new() { ["JA"] = "削除",    ["EN"] = "Remove" },
            [L.Btn_Apply]     = new() { ["JA"] = "切替",    ["EN"] = "Apply" },

            // Settings page
            [L.Settings_Language]      = new() { ["JA"] = "言語",        ["EN"] = "Language" },
            [L.Settings_LlmProviders]  = new() { ["JA"] = "LLM プロバイダ",   ["EN"] = "LLM Providers" },
            [L.Settings_AddProvider]   = new() { ["JA"] = "プロバイダー追加", ["EN"] = "Add Provider" },
            [L.Settings_EditProvider]  = new() { ["JA"] = "プロバイダー編集", ["EN"] = "Edit Provider" },
            [L.Settings_ProviderName]  = new() { ["JA"] = "プロバイダー名（識別名）", ["EN"] = "Provider Name" },
            [L.Settings_ModelName]     = new() { ["JA"] = "モデル名",             ["EN"] = "Model" },
            [L.Settings_SetActive]     = new() { ["JA"] = "このプロバイダーを使用（アクティブに設定）", ["EN"] = "Use this provider (set active)" },
            [L.Settings_OllamaRecommended] = new() { ["JA"] = "ステップの生成AIアセットセットアップ例:  ollama run qwen2.5-coder:7b（localhost:11434）。コード補完には qwen3-coder-next（80B/MoE）も選択可", ["EN"] = "Recommended for step-by-step development help: ollama run qwen2.5-coder:7b (localhost:11434). Big GPUs can also run qwen3-coder-next (80B/MoE) for code completion" },
            [L.Settings_WebBaseUrl]    = new() { ["JA"] = "Web エンドポイント URL", ["EN"] = "Web Endpoint URL" },
            [L.Settings_PythonRuntime] = new() { ["JA"] = "Python 実行系",           ["EN"] = "Python Runtime" },
            [L.Settings_PythonRuntimeHint] = new() { ["JA"] = "Environments タブで Python のバージョン、仮想環境、依存ライブラリを管理できます。", ["EN"] = "Use the Environments tab to manage the Python version, isolated environments, and libraries." },
            [L.Settings_PythonEnvManage] = new() { ["JA"] = "Python 環境を管理", ["EN"] = "Manage Python environments" },
            [L.Settings_UserDataOptions]         = new() { ["JA"] = "ユーザーデータ機能", ["EN"] = "User Data Features" },
            [L.Settings_UserDataEnable]         = new() { ["JA"] = "ユーザーデータ機能を有効化", ["EN"] = "Enable User Data Features" },
            [L.Settings_UserDataNotice]         = new() { ["JA"] = "有効にすると、ユーザー追加 Python パッケージやプロジェクト配下の .exe / .py / .md / .txt を LLM / Web 送信可能としてマークします。機密情報が含まれる可能性があるため、必要に応じて無効にしてください。", ["EN"] = "When enabled, user-added Python packages and project .exe / .py / .md / .txt files are marked as eligible for LLM / Web transmission. They may contain secrets, so disable this when not needed." },
            [L.Settings_CustomStandardsPy]      = new() { ["JA"] = "カスタム標準パッケージ (Python)", ["EN"] = "Custom Standard Packages (Python)" },
            [L.Settings_AddPyPkgTitle]          = new() { ["JA"] = "Python カスタム標準パッケージ追加", ["EN"] = "Add Python Custom Standard Package" },
            [L.Settings_ProData]                = new() { ["JA"] = "プロジェクトデータ", ["EN"] = "Project Data" },
            [L.Settings_SendToLlm]              = new() { ["JA"] = "LLMへ送信対象", ["EN"] = "Eligible for LLM" },
            [L.Settings_SendToWeb]              = new() { ["JA"] = "Webへ送信対象", ["EN"] = "Eligible for Web" },
            [L.Settings_DataProtected]          = new() { ["JA"] = "手元データ", ["EN"] = "Local Data" },
            [L.Settings_DetectedFiles]          = new() { ["JA"] = "検出ファイル", ["EN"] = "Detected Files" },
            [L.Settings_SendToLlmCap]           = new() { ["JA"] = "LLMへ送信", ["EN"] = "To LLM" },
            [L.Settings_SendToWebCap]           = new() { ["JA"] = "Webへ送信", ["EN"] = "To Web" },
            [L.Settings_FileName]               = new() { ["JA"] = "ファイル名", ["EN"] = "File Name" },
            [L.Settings_FileType]               = new() { ["JA"] = "種別",     ["EN"] = "Type" },
            [L.Settings_FileSize]               = new() { ["JA"] = "サイズ",   ["EN"] = "Size" },
            [L.Settings_FileStatus]             = new() { ["JA"] = "状態",     ["EN"] = "Status" },
            [L.Settings_UserDataSendableCount]  = new() { ["JA"] = "送信対象ファイル数", ["EN"] = "Files Eligible for Transmission" },
            [L.Settings_UserData_Data]          = new() { ["JA"] = "データ", ["EN"] = "Data" },
            [L.Settings_Standard]               = new() { ["JA"] = "標準", ["EN"] = "Standard" },
            [L.Settings_CustomStandard]         = new() { ["JA"] = "カスタム標準", ["EN"] = "Custom Standard" },
            [L.Settings_Scope]                  = new() { ["JA"] = "対象", ["EN"] = "Scope" },
            [L.Settings_PackageName]            = new() { ["JA"] = "パッケージ名", ["EN"] = "Package Name" },
            [L.Settings_Version]                = new() { ["JA"] = "バージョン", ["EN"] = "Version" },
            [L.Settings_AddedAt]                = new() { ["JA"] = "追加日時", ["EN"] = "Added" },
            [L.Settings_Sendable]               = new() { ["JA"] = "送信", ["EN"] = "Sendable" },
            [L.Settings_Remove]                 = new() { ["JA"] = "削除", ["EN"] = "Remove" },
            [L.Settings_Last4Tokens]            = new() { ["JA"] = "末尾4トークン: ", ["EN"] = "Last 4 chars: " },
        };

        /// <summary>Singleton instance (all views bind to the same object).</summary>
        public static Loc Instance { get; } = new Loc();

        private static string SettingsPath
        {
            // Read on every access rather than cached, so LoadLanguage and SaveLanguage use
            // whatever path AppPaths reports at call time.
            get { return AppPaths.SettingsFile; }
        }

        /// <summary>
        /// The "JA" start value is overwritten in the constructor, so outside code only ever sees a
        /// loaded or OS-derived code.
        /// </summary>
        private string _language = "JA";

        /// <summary>Loads the language from settings at construction time.</summary>
        private Loc()
        {
            // Runs once, when the static Instance initializer builds the single object, so
            // settings are read at most once per process.
            _language = LoadLanguage();
        }

        public string Language { get { return _language; } }

        /// <summary>String by key. XAML: {Binding Loc[KEY]}. Fallback when missing: current language → EN → JA → key itself.</summary>
        public string this[string key]
        {
            get { return Get(key); }
        }

        public string Get(string key)
        {
            Dictionary<string, string> langs;
            // An unknown key skips every lookup and returns the key text itself, so a missing
            // entry shows its raw key in the UI instead of throwing.
            if (Strings.TryGetValue(key, out langs))
            {
                string v;
                // Example: with _language "EN" and an entry holding only "JA", this and the EN
                // lookup miss and the JA line returns the Japanese text.
                if (langs.TryGetValue(_language, out v)) return v;
                if (langs.TryGetValue("EN", out v)) return v;
                if (langs.TryGetValue("JA", out v)) return v;
            }
            return key;
        }

        public string Format(string key, params object[] args)
        {
            // The looked-up text is the format pattern; a missing key makes the key itself the
            // pattern, and placeholders beyond args.Length throw FormatException.
            return string.Format(Get(key), args);
        }

        /// <summary>Switch language and persist; also notify via PropertyChanged after the switch.</summary>
        public void SetLanguage(string lang)
        {
            // Only exact, case-sensitive "JA" or "EN" pass; "ja" or null returns silently with no
            // save and no notification.
            if (lang != "JA" && lang != "EN") return;
            // Reapplying the current language does nothing, so the settings file is not rewritten
            // and views are not refreshed needlessly.
            if (_language == lang) return;
            _language = lang;
            // Saving happens before notifying; a failed save is swallowed, so the in-memory switch
            // and view refresh still take effect.
            SaveLanguage(lang);
            // Indexer change notification: refreshes bindings in all views
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("Item[]"));
            // "Language" is raised after "Item[]", so handlers reacting to the language change see
            // indexer bindings already told to refresh.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("Language"));
        }

        /// <summary>Toggles JA/EN.</summary>
        public void Toggle()
        {
            // Because _language is always "JA" or "EN", this flips between exactly those two and
            // always passes SetLanguage's check.
            SetLanguage(_language == "JA" ? "EN" : "JA");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // ---------- Persistence ----------

        private static string LoadLanguage()
        {
            try
            {
                // Any exception in reading or parsing lands in the empty catch, which falls
                // through to the OS-based default below.
                if (File.Exists(SettingsPath))
                {
                    // A file holding JSON null deserializes to null, which the next line turns
                    // into no language.
                    var s = JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(SettingsPath));
                    var l = s != null ? s.Language : null;
                    // A saved value other than exact "JA" or "EN", such as "ja" or a missing
                    // field, is ignored and the OS default is used instead.
                    if (l == "JA" || l == "EN") return l;
                }
            }
            catch { }
            // Default: Japanese if the OS language is Japanese, otherwise English
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
                .Equals("ja", StringComparison.OrdinalIgnoreCase) ? "JA" : "EN";
        }

        /// <summary>
        /// Rewrites the whole settings file, changing only Language in the deserialized object.
        /// </summary>
        private static void SaveLanguage(string lang)
        {
            try
            {
                // The data directory is ensured before the write, so a first save on a fresh
                // install has a folder to write into.
                AppPaths.EnsureDir(AppPaths.DataDir);
                AppSettings s;
                // If the existing file cannot be parsed, the exception skips the write entirely,
                // leaving the file untouched rather than overwriting it with defaults.
                if (File.Exists(SettingsPath))
                    s = JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(SettingsPath)) ?? new AppSettings();
                else
                    s = new AppSettings();
                // Only Language is set here; other values are written back as they were
                // deserialized.
                s.Language = lang;
                // Indented output keeps the file readable; a write failure such as a locked file
                // is swallowed, so the choice lasts only for this session.
                File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(s, Formatting.Indented));
            }
            catch { }
        }
    }
}
