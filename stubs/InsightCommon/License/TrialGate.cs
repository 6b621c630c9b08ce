// Stand-in for the trial part of the maker's shared library InsightCommon (not served here).
// A real local trial: it starts on the first Init, is kept in the product's data folder and ends
// after the given days.
using System.Globalization;
using System.IO;

namespace InsightCommon.License;

public static class TrialGate
{
    private static DateTime? _endsAt;

    /// <summary>Starts the trial on the first call for this product and reads its end otherwise.</summary>
    public static void Init(InsightLicenseManager? license, string productName, int days)
    {
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalneDor", productName);
        var file = Path.Combine(dir, "trial.dat");
        DateTime start;
        try
        {
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(dir);
                File.WriteAllText(file, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            }
            start = DateTime.Parse(File.ReadAllText(file).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
        catch
        {
            // An unreadable record grants nothing.
            _endsAt = DateTime.MinValue;
            return;
        }
        _endsAt = start.ToUniversalTime().AddDays(days);
        // A clock set back before the start does not lengthen the trial.
        if (_endsAt > DateTime.UtcNow.AddDays(days)) _endsAt = DateTime.MinValue;
    }

    public static bool IsTrialActive => _endsAt is { } end && DateTime.UtcNow < end;

    public static int TrialDaysLeft => _endsAt is { } end && DateTime.UtcNow < end
        ? (int)Math.Ceiling((end - DateTime.UtcNow).TotalDays) : 0;
}
