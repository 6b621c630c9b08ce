// Stand-in for the licensing part of the maker's shared library InsightCommon (not served here).
// The licence server is not rebuilt: nothing is sent, every activation is refused and the plan
// stays None. Only the members InsightPy calls are here.
namespace InsightCommon.License;

/// <summary>The plan a licence grants.</summary>
public enum PlanCode { None, Trial, PaidBusiness, PaidEnterprise }

/// <summary>What the licence server answers to an activation or a verification.</summary>
public enum ActivationResultCode { Success, Refused, UnpaidHold, Revoked, NotSellable, SignInRevoked, Expired }

/// <summary>The licence in force on this device.</summary>
public sealed class LicenseInfo
{
    public PlanCode Plan { get; internal set; } = PlanCode.None;
}

/// <summary>The answer to a verification.</summary>
public sealed record LicenseCheckResult(ActivationResultCode Code);

public sealed class InsightLicenseManager
{
    /// <summary>Names the setting that points at the licence server (this machine by default).</summary>
    public const string ServerUrlVariable = "INSIGHT_LICENSE_SERVER_URL";

    public InsightLicenseManager(string productCode, string productName) { }

    /// <summary>No paid plan can be activated here, so this stays None.</summary>
    public LicenseInfo CurrentLicense { get; } = new();

    /// <summary>Nothing is activated, so there is nothing to verify: no result.</summary>
    public Task<LicenseCheckResult?> VerifyOnStartupAsync() => Task.FromResult<LicenseCheckResult?>(null);

    public void Deactivate() => CurrentLicense.Plan = PlanCode.None;

    public static string ResolveLicenseServerUrl()
    {
        var url = Environment.GetEnvironmentVariable(ServerUrlVariable);
        return string.IsNullOrWhiteSpace(url) ? "http://localhost/" : url.Trim();
    }
}

/// <summary>Binds a licence key to this device through the licence server; this stand-in refuses every key.</summary>
public sealed class DeviceActivationService
{
    public DeviceActivationService(string dataDir, string serverUrl) { }

    public Task<ActivationResultCode> ActivateAsync(string licenseKey) => Task.FromResult(ActivationResultCode.Refused);
}

/// <summary>Registers keys of third-party control suites; InsightPy uses none, so this does nothing.</summary>
public static class ThirdPartyLicenseProvider
{
    public static void RegisterSyncfusion(string edition) { }
}
