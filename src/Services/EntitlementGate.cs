using InsightCommon.License;

namespace InsightPy.Services
{
    /// <summary>
    /// 無料おためし（30日）の開始と状態の判定（InsightPy 用）。
    /// </summary>
    public static class EntitlementGate
    {
        /// <summary>おためし日数。</summary>
        public const int TrialDays = 30;

        /// <summary>30日お試しゲート（共通プリミティブに委譲）。</summary>
        public static void EnsureStarted(InsightLicenseManager? license) => TrialGate.Init(license, "InsightPy", TrialDays);

        /// <summary>フルトライアル中か。</summary>
        public static bool IsTrialActive => TrialGate.IsTrialActive;

        /// <summary>トライアル残日数。</summary>
        public static int TrialDaysLeft => TrialGate.TrialDaysLeft;
    }
}
