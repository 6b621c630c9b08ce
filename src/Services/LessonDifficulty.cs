/*
 * Holds a fixed table from lesson ID to difficulty level 1 to 3, which LessonStore.Load copies
 * onto each Lesson as it is read. Of looks an ID up and returns 0 for any ID not in the table, so
 * lessons added to the JSON data without an entry here show as unset. Max equals the highest level
 * used in the table. Lookups use the default string comparer, so IDs must match exactly, including
 * case, and a null ID makes TryGetValue throw ArgumentNullException.
 */
namespace InsightPy.Services
{
    /// <summary>
    /// 課の難易度（レベル感）。授業計画の docs/data/lessons.json と 1 対 1 で対応し、
    /// 教材データには含めず本クラスに保持する。
    /// 1 = 基礎 / 2 = 標準（発展） / 3 = お助け（手厚い土台）
    /// </summary>
    public static class LessonDifficulty
    {
        /// <summary>難易度の最大値（星表示に使う）。</summary>
        public const int Max = 3;

        /// <summary>指定した課 ID の難易度を返す（不明な ID は 0＝未設定）。</summary>
        public static int Of(string id) => Map.TryGetValue(id, out var d) ? d : 0;

        /// <summary>
        /// Entries are added through the indexer, so a repeated key would silently keep its last
        /// value instead of throwing during type initialization. The table is built when the class
        /// is first used, before Of can run, even though it is declared after Of. For example,
        /// Of("basic-print") gives 1, Of("algo-binary-search") gives 3, and an unknown ID gives 0.
        /// </summary>
        private static readonly Dictionary<string, int> Map = new()
        {
            // 01 プログラミング基礎（1-30）
            ["basic-print"] = 1, ["basic-variable"] = 1, ["basic-arithmetic"] = 1,
            ["basic-string-ops"] = 1, ["basic-string-slice"] = 2, ["basic-input-as-variable"] = 1,
            ["basic-types-cast"] = 2, ["basic-comparison"] = 1, ["basic-logical"] = 2,
            ["basic-if"] = 1, ["basic-for-range"] = 2, ["basic-while"] = 2, ["basic-list"] = 2,
            // 02 アルゴリズム基礎（31-40）
            ["algo-what-is-algorithm"] = 1, ["algo-list-sum-avg-max"] = 2,
            ["algo-linear-search"] = 2, ["algo-binary-search"] = 3, ["algo-search-compare-count"] = 2,
            ["algo-selection-sort"] = 3, ["algo-bubble-sort"] = 3, ["algo-recursion-factorial"] = 3,
            ["algo-recursion-fibonacci"] = 3, ["algo-euclid-gcd"] = 3, ["algo-prime-sieve"] = 3,
            // 03 デジタル基礎（41-50）
            ["digital-binary-to-decimal-bin"] = 2, ["digital-decimal-from-binary"] = 2,
            ["digital-bits-and-information"] = 2, ["digital-logic-gates"] = 2,
            ["digital-bitwise-operators"] = 2, ["digital-half-adder"] = 3,
            ["digital-floating-point-error"] = 3, ["digital-character-codes"] = 2,
            ["digital-sampling-quantization"] = 3, ["digital-rgb-color"] = 2,
            ["digital-run-length-encoding"] = 3,
            // 04 ネットワークとデータベース入門（51-60）
            ["net-packet-split"] = 2, ["net-packet-reassemble"] = 2, ["net-ip-bits"] = 2,
            ["net-subnet-and"] = 3, ["net-parity-bit"] = 2, ["net-checksum"] = 2,
            ["net-hash-fingerprint"] = 3, ["net-db-select-where"] = 2, ["net-db-sort-join"] = 3,
            // 05 シミュレーション・確率（61-68）
            ["sim-random-dice"] = 2, ["sim-dice-1000"] = 2, ["sim-monte-carlo-pi"] = 3,
            ["sim-random-walk"] = 3, ["sim-compound-interest"] = 2, ["sim-population-growth"] = 3,
            ["sim-queue"] = 3, ["sim-coin-law-large-numbers"] = 3,
            // 06 データ分析・統計の初歩（69-78）
            ["data-central-tendency"] = 2, ["data-variance-stdev"] = 3, ["data-range-quartiles"] = 2,
            ["data-frequency-histogram"] = 2, ["data-deviation-value"] = 3,
            ["data-normalize-standardize"] = 3, ["data-correlation"] = 3, ["data-scatter-plot"] = 2,
            ["data-linear-regression"] = 3, ["data-csv-aggregate"] = 2,
            // 07 情報セキュリティ・Society 5.0（79-87）
            ["sec-caesar-cipher"] = 2, ["sec-frequency-analysis"] = 3, ["sec-xor-cipher"] = 3,
            ["sec-password-hash"] = 2, ["sec-hash-oneway"] = 2, ["sec-public-key"] = 3,
            ["sec-password-generator"] = 2, ["sec-pdca-data"] = 2, ["sec-data-masking"] = 2,
            // 08 応用（88-100）
            ["adv-class-intro"] = 3, ["adv-class-init"] = 3, ["adv-class-method"] = 3,
            ["adv-class-inherit"] = 3, ["adv-module-import"] = 3, ["adv-module-split"] = 3,
            ["adv-project-business"] = 3,
            // 09 業務自動化（101-117）
            ["pc-excel-create"] = 1, ["pc-excel-sum"] = 2, ["pc-excel-monthly"] = 2,
            ["pc-word-create"] = 1, ["pc-word-mailmerge"] = 2, ["pc-pptx-create"] = 2,
            ["pc-pdf-merge"] = 1, ["pc-files-organize"] = 2, ["pc-files-rename"] = 1,
            ["pc-schedule-intro"] = 1, ["pc-schedule-report"] = 3, ["pc-rpa-intro"] = 2,
        };
    }
}
