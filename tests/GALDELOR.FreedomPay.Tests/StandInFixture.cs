/*
 * Starts one StandIn for the test collection and builds what the services need to reach it. That
 * is a ConfigInfo pointing the Freeway, HPC and HPP domains at the gateway port, the device
 * address, and TestFactory instances. TestFactory serves both as the IHttpClientFactory and as the
 * message handler. It records every request, and it lets an intercept answer a call by index or
 * forward it to the StandIn over TLS. TLS is accepted only with the StandIn's own certificate,
 * which is written to a temp file and loaded here.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using GALDELOR.FreedomPay.Domain;
using GALDELOR.FreedomPay.Stubs;
using Xunit;

namespace GALDELOR.FreedomPay.Tests;

/// <summary>Starts the stand-in once, on free ports, for every test of the collection.</summary>
public sealed class StandInFixture : IAsyncLifetime
{
    /// <summary>
    /// Set in InitializeAsync, which xUnit runs before any test of the collection.
    /// </summary>
    public StandIn StandIn { get; private set; } = null!;
    public X509Certificate2 Trusted { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        // The certificate file name carries a GUID, so each run writes its own file.
        StandIn = await StandIn.StartAsync(0, 0, Path.Combine(Path.GetTempPath(), $"galdelor-tests-{Guid.NewGuid():N}.cer"));
        Trusted = X509Certificate2.CreateFromPem(File.ReadAllText(StandIn.CertificatePath));
    }

    public async Task DisposeAsync()
    {
        await StandIn.DisposeAsync();
        // The StandIn is disposed first; its CertificatePath is still readable afterwards for the
        // delete.
        File.Delete(StandIn.CertificatePath);
    }

    public ConfigInfo Config()
    {
        var domain = $"127.0.0.1:{StandIn.GatewayPort}";
        return new ConfigInfo
        {
            StoreId = "1464000001", TerminalId = "2464000001", ESKey = "TESTESKEY",
            FreewayUrlDomain = domain, HPCUrlDomain = domain, HPPUrlDomain = domain,
        };
    }

    public string DeviceAddress => $"127.0.0.1:{StandIn.DevicePort}";

    /// <summary>
    /// Each call makes a new factory with an empty Sent list. A null intercept forwards every call.
    /// </summary>
    public TestFactory Factory(Func<int, Func<Task<HttpResponseMessage>>, Task<HttpResponseMessage>>? intercept = null) =>
        new(Trusted, intercept);
}

/// <summary>
/// Its name must match the Collection attribute on the test class for the fixture to be shared.
/// </summary>
[CollectionDefinition("stand-in")]
public sealed class StandInCollection : ICollectionFixture<StandInFixture>
{
}

/// <summary>
/// The services' IHttpClientFactory: trusts only the stand-in's certificate, keeps every request
/// it sends, and lets a test answer a call itself (by its index) instead of the stand-in.
/// </summary>
public sealed class TestFactory : DelegatingHandler, IHttpClientFactory
{
    /// <summary>
    /// Called with the call's index and a callback that forwards the request to the StandIn.
    /// </summary>
    private readonly Func<int, Func<Task<HttpResponseMessage>>, Task<HttpResponseMessage>>? _intercept;

    /// <summary>
    /// Accepts a server certificate only if its raw bytes equal the trusted one; a missing
    /// certificate is refused.
    /// </summary>
    public TestFactory(X509Certificate2 trusted, Func<int, Func<Task<HttpResponseMessage>>, Task<HttpResponseMessage>>? intercept)
        : base(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, c, _, _) => c != null && c.RawData.AsSpan().SequenceEqual(trusted.RawData) })
    {
        _intercept = intercept;
    }

    public List<(string Url, string Body)> Sent { get; } = new();

    /// <summary>
    /// Passing false keeps a disposed HttpClient from disposing this handler, which every client
    /// from the factory shares.
    /// </summary>
    public HttpClient CreateClient(string name) => new(this, false);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var body = request.Content == null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
        int index;
        // The lock gives concurrent sends distinct indices that match their position in Sent.
        lock (Sent)
        {
            index = Sent.Count;
            Sent.Add((request.RequestUri!.ToString(), body));
        }
        // Forwarding is left to the intercept, which may call it, skip it or wait on it.
        Task<HttpResponseMessage> Forward() => base.SendAsync(request, cancellationToken);
        return _intercept == null ? await Forward() : await _intercept(index, Forward);
    }

    public static Task<HttpResponseMessage> Reply(HttpStatusCode status, string content = "") =>
        Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(content, Encoding.UTF8, "text/xml") });

    /// <summary>A gateway reply with the given SubmitResult content.</summary>
    public static Task<HttpResponseMessage> Soap(string result) => Reply(HttpStatusCode.OK,
        "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><SubmitResponse xmlns=\"http://freeway.freedompay.com/\">"
        + $"<SubmitResult>{result}</SubmitResult></SubmitResponse></soap:Body></soap:Envelope>");

    /// <summary>Forwards every call, but answers the first only after the caller's one-second timeout.</summary>
    public static async Task<HttpResponseMessage> FirstAnswersLate(int index, Func<Task<HttpResponseMessage>> forward)
    {
        var reply = await forward();
        if (index == 0)
            await Task.Delay(2500);
        return reply;
    }

    /// <summary>Forwards the call, then rewrites the stand-in's reply text.</summary>
    public static async Task<HttpResponseMessage> Rewrite(Func<Task<HttpResponseMessage>> forward, string from, string to)
    {
        var reply = await forward();
        // Replaces every match, then builds a new text/xml reply with the same status; other
        // headers are not carried over.
        var text = (await reply.Content.ReadAsStringAsync()).Replace(from, to);
        return await Reply(reply.StatusCode, text);
    }
}
