/*
 * Checks that a new license manager with no activated plan starts the trial gate at its full
 * length and that a second start keeps that length, and that the browser launcher refuses blank,
 * malformed and non-web links.
 */
using InsightCommon.License;
using InsightPy.Services;
using Xunit;

namespace InsightPy.Tests;

/// <summary>The trial gate on paid features and the purchase page's link check.</summary>
public class LicenseTests
{
    [Fact]
    public async Task TrialStartsOnFirstLaunchWhileNoPlanIsActivated()
    {
        var license = new InsightLicenseManager("INPY", "InsightPy");
        EntitlementGate.EnsureStarted(license);
        Assert.True(EntitlementGate.IsTrialActive);
        Assert.Equal(EntitlementGate.TrialDays, EntitlementGate.TrialDaysLeft);
        Assert.Equal(PlanCode.None, license.CurrentLicense.Plan);
        // With no plan active, startup verification is expected to return null rather than a
        // message.
        Assert.Null(await license.VerifyOnStartupAsync());
        // A second launch keeps the first start.
        EntitlementGate.EnsureStarted(license);
        Assert.Equal(EntitlementGate.TrialDays, EntitlementGate.TrialDaysLeft);
    }

    /// <summary>
    /// Each case is null, blank, not a URL, or a file or ftp link, and OpenUrl must return false
    /// for every one.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("   ")]
    [InlineData("not a url")]
    [InlineData("file:///etc/passwd")]
    [InlineData("ftp://example.com/buy")]
    public void OnlyWebLinksAreOpened(string? url) => Assert.False(BrowserLauncher.OpenUrl(url));
}
