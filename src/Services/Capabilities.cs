/*
 * Static text for the "what you can do" panel, where each entry pairs an emoji icon with a title
 * and a description. Get returns the Japanese list only for the exact code "JA" and the English
 * list for any other value. Both arrays hold the same eleven features in the same order, so
 * switching language shows matching entries.
 */
using System.IO;
using Newtonsoft.Json;

namespace InsightPy.Services;

/// <summary>「できること」欄の 1 件分。</summary>
public sealed record Capability(string Icon, string Title, string Desc);

public static class Capabilities
{
    /// <summary>
    /// The comparison is case-sensitive, so "ja" or null gets the English list.
    /// </summary>
    public static IReadOnlyList<Capability> Get(string lang) => lang == "JA" ? Ja : En;

    /// <summary>
    /// Array order is the order Get returns. Adding or moving an entry here needs the matching
    /// change in En to keep the two languages aligned.
    /// </summary>
    private static readonly Capability[] Ja =
    {
        new("📊", "Excel 自動化", "openpyxl で集計表・数式・色付けまで。Office のインストール不要。"),
        new("📝", "Word / PowerPoint", "python-docx・python-pptx で文書やスライドを量産。"),
        new("📄", "PDF 処理", "pypdf で結合・分割・ページ抽出。"),
        new("🗂", "ファイル整理", "大量のファイルを一括リネーム・仕分け・変換。"),
        new("🌐", "Web 取得・解析", "requests＋BeautifulSoup でページ取得とスクレイピング。"),
        new("🤖", "ブラウザ自動化（RPA）", "Selenium で画面操作を自動化。pyautogui で画面 RPA も。"),
        new("📈", "データ分析・グラフ", "pandas・numpy で集計、matplotlib でグラフ化。"),
        new("🖼", "画像処理", "Pillow で一括リサイズ・変換・加工。"),
        new("⏱", "スケジュール実行", "保存したスクリプトを毎日・平日・毎週、無人で実行。"),
        new("🔗", "ジョブ（連続実行）", "複数のスクリプトを1つのジョブに束ねて、順番に一気に実行できます。"),
        new("🧩", "クラス・複数ファイル", "クラス（オブジェクト指向）に対応。同じフォルダに複数の .py を置けば、互いに import できる『プロジェクト』として実行できます。"),
    };

    /// <summary>
    /// Entry-for-entry English counterpart of Ja.
    /// </summary>
    private static readonly Capability[] En =
    {
        new("📊", "Excel automation", "Totals, formulas and styling with openpyxl. No Office needed."),
        new("📝", "Word / PowerPoint", "Mass-produce documents and slides with python-docx/pptx."),
        new("📄", "PDF processing", "Merge, split and extract pages with pypdf."),
        new("🗂", "File wrangling", "Batch rename, sort and convert many files."),
        new("🌐", "Web fetch & parse", "Fetch and scrape pages with requests + BeautifulSoup."),
        new("🤖", "Browser automation (RPA)", "Automate the browser with Selenium; screen RPA with pyautogui."),
        new("📈", "Data analysis & charts", "Crunch data with pandas/numpy, chart with matplotlib."),
        new("🖼", "Image processing", "Batch resize, convert and edit with Pillow."),
        new("⏱", "Scheduled runs", "Run saved scripts unattended — daily, weekdays, weekly."),
        new("🔗", "Jobs (run in sequence)", "Bundle several scripts into one job and run them in order."),
        new("🧩", "Classes & multi-file", "Object-oriented classes supported. Put several .py files in one folder and they run as a 'project' that can import each other."),
    };
}
