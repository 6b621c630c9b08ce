// Stand-in for the AI part of the maker's shared library InsightCommon (not served here).
// A small client for an OpenAI-style chat endpoint named in a saved settings file:
// %APPDATA%/JalneDor/ai/<productCode>.json with {"Endpoint": "...", "Model": "...", "ApiKey": "..."}.
// The settings window (InsightCommon.UI.AiSettingsDialog) saves the key encrypted for the user as
// "EncryptedApiKey"; a plain "ApiKey" written by hand is still read.
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace InsightCommon.AI;

public interface IAiProvider
{
    /// <summary>True when an endpoint is set.</summary>
    bool IsConfigured { get; }

    /// <summary>Sends one system and one user message and returns the reply's text; failures throw.</summary>
    Task<string> SendMessageAsync(string message, string systemPrompt, CancellationToken ct);
}

public static class AiProviderFactory
{
    public static string SettingsPath(string productCode) => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalneDor", "ai", productCode + ".json");

    public static IAiProvider CreateFromSavedConfig(string productCode) => new ChatCompletionProvider(LoadSettings(productCode));

    /// <summary>The saved settings, with the encrypted key decrypted into ApiKey.</summary>
    public static AiSettings LoadSettings(string productCode)
    {
        var path = SettingsPath(productCode);
        var settings = File.Exists(path)
            ? JsonSerializer.Deserialize<AiSettings>(File.ReadAllText(path)) ?? new AiSettings()
            : new AiSettings();
        if (settings.EncryptedApiKey.Length > 0)
            settings.ApiKey = Encoding.UTF8.GetString(ProtectedData.Unprotect(
                Convert.FromBase64String(settings.EncryptedApiKey), null, DataProtectionScope.CurrentUser));
        return settings;
    }

    /// <summary>Saves the endpoint, the model and the key, encrypted for the current user.</summary>
    public static void SaveSettings(string productCode, string endpoint, string model, string apiKey)
    {
        var saved = new AiSettings { Endpoint = endpoint, Model = model };
        if (apiKey.Length > 0)
            saved.EncryptedApiKey = Convert.ToBase64String(ProtectedData.Protect(
                Encoding.UTF8.GetBytes(apiKey), null, DataProtectionScope.CurrentUser));
        var path = SettingsPath(productCode);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(saved));
    }
}

public sealed class AiSettings
{
    public string Endpoint { get; set; } = "";
    public string Model { get; set; } = "";
    public string ApiKey { get; set; } = "";
    public string EncryptedApiKey { get; set; } = "";
}

internal sealed class ChatCompletionProvider : IAiProvider
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(120) };
    private readonly AiSettings _settings;

    public ChatCompletionProvider(AiSettings settings) => _settings = settings;

    public bool IsConfigured => !string.IsNullOrWhiteSpace(_settings.Endpoint);

    public async Task<string> SendMessageAsync(string message, string systemPrompt, CancellationToken ct)
    {
        if (!IsConfigured) throw new InvalidOperationException("No AI endpoint is configured.");
        var body = new JsonObject
        {
            ["model"] = _settings.Model,
            ["messages"] = new JsonArray
            {
                new JsonObject { ["role"] = "system", ["content"] = systemPrompt },
                new JsonObject { ["role"] = "user", ["content"] = message },
            },
        };
        using var request = new HttpRequestMessage(HttpMethod.Post, _settings.Endpoint)
        {
            Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json"),
        };
        if (!string.IsNullOrWhiteSpace(_settings.ApiKey))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _settings.ApiKey);
        using var response = await Http.SendAsync(request, ct).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var reply = JsonNode.Parse(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        return (string?)reply?["choices"]?[0]?["message"]?["content"] ?? "";
    }
}
