using System.Net;
using System.Net.Sockets;
using System.Text;
using InsightCommon.AI;
using InsightPy.Services;
using Xunit;

namespace InsightPy.Tests;

/// <summary>Drafting code (AiCodeGenerator) and the tutor (SocraticTutorService).</summary>
public class AiAndTutorTests : IDisposable
{
    private readonly string _settings = AiProviderFactory.SettingsPath(AiCodeGenerator.ProductCode);

    public AiAndTutorTests()
    {
        Loc.Instance.SetLanguage("EN");
        Directory.CreateDirectory(Path.GetDirectoryName(_settings)!);
        File.Delete(_settings);
    }

    public void Dispose() => File.Delete(_settings);

    /// <summary>Answers every chat request on a loopback port with the given reply text.</summary>
    private sealed class ChatServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        public readonly List<string> Requests = new();

        public ChatServer(string reply)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await _listener.GetContextAsync(); } catch { return; }
                    using (var r = new StreamReader(ctx.Request.InputStream)) lock (Requests) Requests.Add(r.ReadToEnd());
                    var body = Encoding.UTF8.GetBytes(
                        "{\"choices\":[{\"message\":{\"role\":\"assistant\",\"content\":" +
                        System.Text.Json.JsonSerializer.Serialize(reply) + "}}]}");
                    ctx.Response.ContentType = "application/json";
                    await ctx.Response.OutputStream.WriteAsync(body);
                    ctx.Response.Close();
                }
            });
        }

        public string Url { get; }
        public void Dispose() => _listener.Close();
    }

    private void Configure(string url)
    {
        File.WriteAllText(_settings, "{\"Endpoint\": \"" + url + "\", \"Model\": \"test-model\"}");
    }

    [Fact]
    public async Task DraftUsesTemplatesWhenAiIsNotAllowed()
    {
        using var server = new ChatServer("print('from ai')");
        Configure(server.Url);
        var r = await AiCodeGenerator.GenerateAsync("Make an Excel sheet", allowApi: false, default);
        Assert.False(r.UsedAi);
        Assert.Contains("from openpyxl import Workbook", r.Code);
        Assert.Contains("# Your request: Make an Excel sheet", r.Code);
        Assert.Empty(server.Requests);
    }

    [Fact]
    public async Task DraftTakesTheCodeFenceOfTheAiReply()
    {
        using var server = new ChatServer("Here you go:\n```python\nprint('from ai')\n```\nEnjoy.");
        Configure(server.Url);
        var r = await AiCodeGenerator.GenerateAsync("say hi", allowApi: true, default);
        Assert.True(r.UsedAi);
        Assert.Equal("print('from ai')", r.Code);
        var sent = Assert.Single(server.Requests);
        Assert.Contains("\"role\":\"system\"", sent);
        Assert.Contains("\"content\":\"say hi\"", sent);
        Assert.Contains("\"model\":\"test-model\"", sent);
    }

    [Fact]
    public async Task DraftFallsBackToTemplateOnBlankReplyOrNoEndpoint()
    {
        using (var server = new ChatServer("```python\n   \n```"))
        {
            Configure(server.Url);
            var blank = await AiCodeGenerator.GenerateAsync("rename files in a folder", allowApi: true, default);
            Assert.False(blank.UsedAi);
            Assert.Contains("from pathlib import Path", blank.Code);
        }
        File.Delete(_settings);
        Assert.False(AiCodeGenerator.HasConfiguredProvider());
        var none = await AiCodeGenerator.GenerateAsync("anything", allowApi: true, default);
        Assert.False(none.UsedAi);
        Assert.Contains("print('Write your code here')", none.Code);
    }

    [Fact]
    public async Task TutorAnswersPaidOnlyThenNeedKeyThenAi()
    {
        var tutor = new SocraticTutorService();
        Assert.Equal(Loc.Instance.Get("Tutor.PaidOnly"), await tutor.AskAsync("why?", "", allowApi: false, default));
        Assert.Equal(Loc.Instance.Get("Tutor.NeedKey"), await tutor.AskAsync("why?", "", allowApi: true, default));
        using var server = new ChatServer("  Look at line 2.  ");
        Configure(server.Url);
        Assert.Equal("Look at line 2.", await tutor.AskAsync("why?", "print(x)", allowApi: true, default));
        Assert.Contains("print(x)", Assert.Single(server.Requests));
    }

    [Fact]
    public async Task ErrorExplanationIsRuleBasedWithoutAi()
    {
        var text = await new SocraticTutorService().ExplainErrorAsync("print(totl)",
            "Traceback (most recent call last):\n  File \"main.py\", line 1, in <module>\nNameError: name 'totl' is not defined",
            allowApi: true, default);
        Assert.StartsWith("💡 About NameError", text);
        Assert.Contains("The name 'totl' does not exist yet.", text);
        Assert.EndsWith("(message: name 'totl' is not defined)", text);
    }

    [Fact]
    public void RuleBasedExplanationsFollowTheLanguage()
    {
        Loc.Instance.SetLanguage("JA");
        try
        {
            var ja = SocraticTutorService.ExplainErrorRuleBased("json.decoder.JSONDecodeError: Expecting value");
            Assert.StartsWith("💡 JSONDecodeError の解説", ja);
            Assert.Contains("（メッセージ: Expecting value）", ja);
            Assert.StartsWith("💡 KeyError の解説", SocraticTutorService.ExplainErrorRuleBased("KeyError: 'price'"));
            Assert.Contains("「price」", SocraticTutorService.ExplainErrorRuleBased("KeyError: 'price'"));
        }
        finally { Loc.Instance.SetLanguage("EN"); }
        Assert.Equal("💡 Explanation", SocraticTutorService.ExplainErrorRuleBased("something odd").Split('\n')[0]);
    }
}
