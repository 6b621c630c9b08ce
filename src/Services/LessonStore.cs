/*
 * Defines the lesson, lesson-file and chapter shapes and loads them from JSON under the
 * application's assets\learn folder. Chapters reads the current language from Loc. On the first
 * request for that language it builds the chapter list from lessons.json and then samples.json,
 * and prefers an .en.json sibling when the language is EN and that file exists. Each lesson gets
 * its Difficulty from LessonDifficulty and is grouped into a chapter by section and category. The
 * result is cached per language, and FindById searches the same cached list.
 */
using Newtonsoft.Json;

namespace InsightPy.Services
{
    /// <summary>
    /// チュートリアル（課）。ファイルは AppContext.BaseDirectory + "assets\learn\*.json" から読む。
    /// </summary>
    public sealed class Lesson
    {
        public string Id { get; set; } = "";
        public string Category { get; set; } = "";
        public string Title { get; set; } = "";
        public string Summary { get; set; } = "";
        public string Body { get; set; } = "";            // 解説（プレーンテキスト）
        public string StarterCode { get; set; } = "";     // 初期コード
        public string ExpectedOutput { get; set; } = "";  // 参考：想定される出力
        public string Syntax { get; set; } = "";          // よく使う構文（英語圏は主に Python）
        public string Problem { get; set; } = "";         // 課題（練習問題）
        public string ProjectName { get; set; } = "";  // （UI表示なし）お助けでダブルクリック時に開く教材プロジェクト名。空なら単一ファイル読込
        /// <summary>難易度（1=基礎 / 2=標準（発展） / 3=お助け（手厚い土台））。教材データには含めず LessonDifficulty で付与する。</summary>
        public int Difficulty { get; set; }
        public string VideoId { get; set; } = "";          // 動画パート（YouTube の動画 ID、例 "dQw4w9WgXcQ"）
        /// <summary>教材中の複数ファイル（教材プロジェクト読込時に設定）。null＝StarterCode を主ファイルとして扱う。</summary>
        public List<LessonFile>? Files { get; set; }
    }

    /// <summary>教材に含める 1 ファイル。</summary>
    public sealed class LessonFile
    {
        public string Name { get; set; } = "";
        public string Code { get; set; } = "";
    }

    public sealed class LessonChapter
    {
        /// <summary>大区分（サイドバーに小見出しで表示）。"基礎" / "サンプル"。</summary>
        public string Section { get; set; } = "基礎";
        public string Name { get; set; } = "";
        public List<Lesson> Lessons { get; } = new();
    }

    public static class LessonStore
    {
        /// <summary>サンプル（実利用ジャンル）の大区分名。</summary>
        public const string SampleSection = "サンプル";

        /// <summary>
        /// Keyed by upper-cased language code. Entries are never removed, so changes to the JSON
        /// files after the first load for a language are not seen for the life of the process.
        /// </summary>
        private static readonly Dictionary<string, List<LessonChapter>> _cache = new();

        /// <summary>アプリ表示言語に合わせた課データ。英語時は同名の .en.json（あれば）を使う。</summary>
        public static IReadOnlyList<LessonChapter> Chapters
        {
            get
            {
                // Upper-casing lets "en" and "EN" share one cache entry and match the "EN" test in
                // FileFor.
                var lang = Loc.Instance.Language.ToUpperInvariant();
                if (!_cache.TryGetValue(lang, out var ch))
                {
                    ch = Load(lang);
                    _cache[lang] = ch;
                }
                return ch;
            }
        }

        /// <summary>
        /// Returns the first lesson with this ID in chapter order, so an ID that appears in both
        /// files resolves to the basic-section copy. It returns null when no lesson matches.
        /// </summary>
        public static Lesson? FindById(string id) =>
            Chapters.SelectMany(c => c.Lessons).FirstOrDefault(l => l.Id == id);

        /// <summary>言語で用いるファイル名（英語時は .en.json があればそれ）。</summary>
        private static string FileFor(string baseName, string lang) =>
            lang == "EN" && File.Exists(System.IO.Path.Combine(AppContext.BaseDirectory, "assets", "learn", baseName + ".en.json"))
                ? baseName + ".en.json" : baseName + ".json";

        private static List<LessonChapter> Load(string lang)
        {
            // 大区分と、その区分で開くファイル（区分ごとに読込む元が異なる）
            var sources = new[]
            {
                (Section: "基礎",      File: FileFor("lessons", lang)),
                (Section: SampleSection, File: FileFor("samples", lang)),
            };
            var result = new List<LessonChapter>();
            // Keyed by section and category together, so the same category name under both
            // sections forms two chapters. Chapters keep the order in which their category first
            // appears.
            var names = new Dictionary<(string section, string cat), LessonChapter>();
            foreach (var (section, fileName) in sources)
            {
                foreach (var l in ReadFile(fileName))
                {
                    // 授業計画 docs/data/lessons.json と整合する難易度を名前（ID）で引く
                    l.Difficulty = LessonDifficulty.Of(l.Id);
                    var key = (section, l.Category);
                    if (!names.TryGetValue(key, out var ch))
                    {
                        ch = new LessonChapter { Section = section, Name = l.Category };
                        names[key] = ch;
                        result.Add(ch);
                    }
                    ch.Lessons.Add(l);
                }
            }
            return result;
        }

        /// <summary>
        /// A missing file, unparseable JSON or a JSON null all give an empty list, so that section
        /// adds no chapters.
        /// </summary>
        private static List<Lesson> ReadFile(string name)
        {
            try
            {
                var path = System.IO.Path.Combine(AppContext.BaseDirectory, "assets", "learn", name);
                if (!File.Exists(path)) return new List<Lesson>();
                return JsonConvert.DeserializeObject<List<Lesson>>(File.ReadAllText(path)) ?? new List<Lesson>();
            }
            catch { return new List<Lesson>(); }
        }
    }
}
