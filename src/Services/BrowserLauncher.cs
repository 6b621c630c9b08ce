/*
 * Opens web links in the user's default browser through the shell, but only absolute http or https
 * URLs. OpenUrlWithLang appends the UI language as a lang query parameter and then goes through
 * the same checks.
 */
using System.Diagnostics;

namespace InsightPy.Services;

/// <summary>
/// https / http の URL を、見ている人の既定のブラウザで開く。
/// </summary>
public static class BrowserLauncher
{
    /// <summary>ブラウザを起動できたとき true。</summary>
    public static bool OpenUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return false;    // 空の判定は先に取る
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return false; // URL にならない文字列は起動に使わない
        // file: を渡さない — 任意のファイルを起動に使わない
        if (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp) return false;

        try
        {
            // AbsoluteUri passes the parsed, normalized form rather than the raw input string.
            Process.Start(new ProcessStartInfo { FileName = uri.AbsoluteUri, UseShellExecute = true });
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static bool OpenUrlWithLang(string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return false;
        try
        {
            // An existing lang parameter is left untouched.
            if (url.Contains("lang=", StringComparison.OrdinalIgnoreCase)) return OpenUrl(url);
            var lang = (Loc.Instance.Language ?? "JA").ToLowerInvariant();
            // The fragment is split off so the parameter lands before it. For example,
            // ".../page#top" becomes ".../page?lang=ja#top", and ".../page?id=1" becomes
            // ".../page?id=1&lang=ja".
            var hash = url.IndexOf('#');
            var baseUrl = hash >= 0 ? url[..hash] : url;
            var frag = hash >= 0 ? url[hash..] : "";
            var sep = baseUrl.Contains('?') ? "&" : "?";
            return OpenUrl($"{baseUrl}{sep}lang={lang}{frag}");
        }
        catch { return OpenUrl(url); }
    }
}
