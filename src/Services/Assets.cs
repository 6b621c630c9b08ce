/*
 * Keeps named values that scripts read as environment variables. The list is loaded from
 * assets.json on first use and cached for the process; Set and Remove change the cache and then
 * rewrite the whole file. On disk, secret values appear only as DPAPI-protected text in ValueEnc,
 * and plain values in Value. If the file exists but fails to load, the cache starts empty and
 * saving is disabled, so that empty list never overwrites the file.
 */
using System.IO;
using Newtonsoft.Json;

namespace InsightPy.Services;

/// <summary>InsightPy でスクリプトから読める値（設定値・鍵）。</summary>
public sealed class Asset
{
    public string Name { get; set; } = "";
    public string Value { get; set; } = "";
    public bool Secret { get; set; }
}

/// <summary>
/// 保存先はアプリのデータフォルダの assets.json。
/// 秘密の鍵は平文で置かず、現在の Windows ユーザーだけが戻せる形（DPAPI）でここに置く。
/// スクリプトの実行時には復号して、子プロセスの環境変数で渡す。
/// 読むには環境変数 INSIGHTPY_&lt;名前&gt; を参照する（例: INSIGHTPY_API_KEY）。
/// </summary>
public static class AssetsStore
{
    private const string EnvPrefix = "INSIGHTPY_";

    /// <summary>
    /// Null until first access; after that the file is never reread.
    /// </summary>
    private static List<Asset>? _cache;

    /// <summary>Set when assets.json exists but could not be read; Save then leaves it as it is.</summary>
    private static bool _unreadable;

    public static IReadOnlyList<Asset> All => _cache ?? (_cache = Load());

    /// <summary>EnvName は名前を大文字化し、英数以外を _ に置き換える。様々な名前が同じ変数に落ちるため、保存側で検出する。</summary>
    public static string EnvName(string name)
    {
        // For example, "api key" and "api-key" both become INSIGHTPY_API_KEY, which is the clash
        // EnvCollision reports.
        var sb = new System.Text.StringBuilder(EnvPrefix);
        foreach (var c in name.Trim().ToUpperInvariant())
            sb.Append(char.IsLetterOrDigit(c) ? c : '_');
        return sb.ToString();
    }

    /// <summary>同じ環境変数名に落ちる別の値の名前を返す。なければ null。</summary>
    public static string? EnvCollision(string name)
    {
        var env = EnvName(name);
        // A name differing only in case is the same asset, so it is excluded. The first other
        // asset mapping to the same variable is returned.
        return All.FirstOrDefault(a => !string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase) && EnvName(a.Name) == env)?.Name;
    }

    public static IReadOnlyDictionary<string, string> GetEnvironment()
    {
        // Blank names are skipped. When two names map to one variable, the later one in list order
        // wins.
        var env = new Dictionary<string, string>();
        foreach (var a in All)
            if (!string.IsNullOrWhiteSpace(a.Name))
                env[EnvName(a.Name)] = a.Value;
        return env;
    }

    public static void Set(string name, string value, bool secret)
    {
        var list = _cache ?? (_cache = Load());
        // Lookup ignores case, so setting "Token" updates an existing "token" and keeps its stored
        // spelling.
        var item = list.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
        if (item != null)
        {
            item.Value = value;
            item.Secret = secret;
        }
        else
        {
            list.Add(new Asset { Name = name.Trim(), Value = value, Secret = secret });
        }
        Save();
    }

    public static void Remove(string name)
    {
        var list = _cache ?? (_cache = Load());
        list.RemoveAll(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
        Save();
    }

    private static List<Asset> Load()
    {
        try
        {
            if (File.Exists(AppPaths.AssetsFile))
            {
                // Any exception in this block, whether from reading, parsing or unprotecting a
                // row, discards every row and marks the file unreadable.
                var rows = JsonConvert.DeserializeObject<List<OnDisk>>(File.ReadAllText(AppPaths.AssetsFile));
                if (rows != null)
                    return rows.Select(d => new Asset
                    {
                        Name = d.Name,
                        Secret = d.Secret,
                        Value = d.Secret ? Dpapi.Unprotect(d.ValueEnc) : d.Value,
                    }).ToList();
            }
        }
        catch { _unreadable = true; }

        return new List<Asset>();
    }

    private static void Save()
    {
        // Nothing resets the flag, so after a failed load every change lives in memory only.
        if (_unreadable) return;
        try
        {
            AppPaths.EnsureDir(AppPaths.DataDir);
            var rows = All.Select(a => new OnDisk
            {
                Name = a.Name,
                Secret = a.Secret,
                Value = a.Secret ? "" : a.Value,
                ValueEnc = a.Secret ? Dpapi.Protect(a.Value) : "",
            }).ToList();
            File.WriteAllText(AppPaths.AssetsFile, JsonConvert.SerializeObject(rows, Formatting.Indented));
        }
        catch { }
    }

    /// <summary>
    /// Serialized shape of a row: for secrets Value is written as "", otherwise ValueEnc is.
    /// </summary>
    private sealed class OnDisk
    {
        public string Name { get; set; } = "";
        public string Value { get; set; } = "";
        public string ValueEnc { get; set; } = "";
        public bool Secret { get; set; }
    }
}
